/*
 * Four states; INIT is 0 and therefore the default value.
 */
namespace LannoLix.Common.Models
{
    public enum EmptyType
    {
        INIT,
        LOADING,
        ERROR,
        LOADMORE,
    }
}
