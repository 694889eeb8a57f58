/*
 * Seven game action kinds, numbered from GameTaskInit (0) through GameUnplayable (6) in
 * declaration order.
 */
namespace LannoLix.Common.Models
{
    public enum GameActionType
    {
        GameTaskInit,
        GameTaskPageCanceled,
        GameTaskPageSolved,
        GameTaskPageCompleted,
        GameCompleted,
        GameStop,
        GameUnplayable,
    }
}
