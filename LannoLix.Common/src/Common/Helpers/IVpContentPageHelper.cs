/*
 * A page implements this to answer a back navigation with a bool.
 */
namespace LannoLix.Common.Helpers
{
  public interface IVpContentPageHelper
  {
    bool OnNavigateBack();
  }
}
