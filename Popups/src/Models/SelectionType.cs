using Popups.ViewModels;
using Popups.Models;


namespace Popups.Models
{
    /// <summary>
    /// Tells how a selection popup ended: a list pick, one of three buttons, or cancellation.
    /// </summary>
    public enum SelectionType
    {
        ListeSingleSelection,
        NegativeButton,
        NeuteralButton,
        PositiveButton,
        Canceled,

        // Other names the readers use: the view models read Positive/Neutral/Negative and
        // Customize (the list row); the callers name buttons by what they mean to them.
        Positive = PositiveButton,
        Neutral = NeuteralButton,
        Negative = NegativeButton,
        Customize = ListeSingleSelection,
        Dismissed = Canceled,
        All = NeuteralButton,
        Current = PositiveButton,
        CANCEL = PositiveButton,
        NEGATIVE = NegativeButton,
        Confirm = PositiveButton,
        Action1 = NeuteralButton,
        Skip = NegativeButton,
    }
}
