/*
 * Adds appearing and disappearing notifications to the back-navigation hook a view implements.
 */
namespace LannoLix.Common.Helpers
{
  public interface IVpContentViewHelper
  {
    void OnViewDisappearing();

    void OnViewAppearing();

    bool OnNavigateBack();
  }
}
