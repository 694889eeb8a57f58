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
    }
}
