using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Popups.Models;

namespace Popups.ViewModels
{
	/// <summary>
	/// View model for a list popup: it tracks which item is selected and reports the user's choice
	/// through a delegate or an awaitable task.
	/// </summary>
	public class PopupListViewModel : PopupBaseViewModel
	{
		/// <summary>
		/// Created by GetResult. CheckCallBack or CleanUp completes it once and then nulls it, so
		/// it is never completed a second time.
		/// </summary>
		private TaskCompletionSource<Tuple<SelectionType, ListItemModel>> CallBackTaskCompletionSource;

		public int itemCountHeight = 40;

		public PopupListViewModel() { }

		ObservableCollection<ListItemModel> listItems = new ObservableCollection<ListItemModel>();

		private ListItemModel selectedListItem = null;

		protected bool enableButtons = false;

		/// <summary>
		/// Call this before the user makes a choice. The returned task yields the selection type
		/// and item, or is canceled by CleanUp. A new call replaces any pending source.
		/// </summary>
		public Task<Tuple<SelectionType, ListItemModel>> GetResult()
		{
			CallBackTaskCompletionSource = new TaskCompletionSource<Tuple<SelectionType, ListItemModel>>();
			return CallBackTaskCompletionSource.Task;
		}

		/// <summary>
		/// Returns false and leaves both callbacks pending when no item is selected. It also does
		/// so for Customize while the neutral or positive button is shown. Otherwise it notifies
		/// the delegate and the task with the selected item, then clears them.
		/// </summary>
		public bool CheckCallBack(SelectionType type)
		{
			if (SelectedListItem != null)
			{
				switch (type)
				{
					case SelectionType.Customize:

						if (!showNeuteralButton && !showPositiveButton)
						{
							CallBackDelegate?.Invoke(type, selectedListItem);
							CallBackDelegate = null;

							if (CallBackTaskCompletionSource != null)
							{
								CallBackTaskCompletionSource.SetResult(new Tuple<SelectionType, ListItemModel>(type, selectedListItem));
								CallBackTaskCompletionSource = null;
							}
							return true;
						}
						break;
					default:
						CallBackDelegate?.Invoke(type, selectedListItem);
						CallBackDelegate = null;

						if (CallBackTaskCompletionSource != null)
						{
							CallBackTaskCompletionSource.SetResult(new Tuple<SelectionType, ListItemModel>(type, selectedListItem));
							CallBackTaskCompletionSource = null;
						}
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Awaiting callers get a TaskCanceledException, while the delegate receives Canceled with
		/// a null item.
		/// </summary>
		public void CleanUp()
		{
			CallBackDelegate?.Invoke(SelectionType.Canceled, null);
			CallBackDelegate = null;

			if (CallBackTaskCompletionSource != null)
			{
				CallBackTaskCompletionSource.SetCanceled();
				CallBackTaskCompletionSource = null;
			}
		}

		public bool EnableButtons
		{
			get
			{
				return enableButtons;
			}
			set
			{
				SetProperty(ref enableButtons, value);
			}
		}

		public int ItemCountHeight
		{
			get { return itemCountHeight; }
			set { itemCountHeight = value; }
		}

		public ObservableCollection<ListItemModel> ListItems
		{
			get
			{
				return listItems;
			}
			set
			{
				listItems = value;
				// For example, 5 items give a height of 5 * 48 = 240. The value must not be null,
				// because Count is read here.
				ItemCountHeight = listItems.Count * 48;
				// The first item marked IsSelected becomes the selection, which also sets
				// EnableButtons. If no item is marked, the selection is null.
				SelectedListItem = listItems.FirstOrDefault(sp => sp.IsSelected == true);

			}
		}

		public ListItemModel SelectedListItem
		{
			get
			{
				return selectedListItem;
			}
			set
			{
				selectedListItem = value;
				EnableButtons = selectedListItem != null;
				OnPropertyChanged("SelectedListItem");
			}
		}
	}
}
