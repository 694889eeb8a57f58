using System.Collections.ObjectModel;

namespace Popups.Models
{
    /// <summary>A titled group of list rows.</summary>
    public class ListItemGroupModel : ObservableCollection<ListItemModel>
    {
        public string Title { get; set; }
    }
}
