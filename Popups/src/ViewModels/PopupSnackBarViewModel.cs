/*
 * Holds the state of a snack bar: message and colors, an optional icon, an action button with its
 * label, a dismiss time, a sticky flag, and an ActionId handed back when the action fires. It
 * reports completion in two ways: GetResult hands out a Task that OnSnackBarAction completes with
 * ActionId, and CallBackDelegate is called with ActionId or a fixed name. CleanUp cancels a
 * pending Task when the bar goes away without the action. Only the fill color, message, text
 * colors and icon setters raise PropertyChanged; the flags, label and ActionId are plain fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Popups.ViewModels
{
    public class PopupSnackBarViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The CallerMemberName default on this parameter goes unused by OnSnackBarAction, which
        /// always passes an explicit string.
        /// </summary>
        public delegate void TaskCompletedCallBack ([CallerMemberName] string caller = "");
        TaskCompletedCallBack taskCompletedCallBack = null;
        TaskCompletionSource<string> CallBackTaskCompletionSource;

        /// <summary>
        /// Empty by default. In that case OnSnackBarAction passes "OnSnackBarAction" to the
        /// delegate, while the Task still completes with the empty ActionId.
        /// </summary>
        private string actionId = string.Empty;
        public string ActionId
        {
            get { return actionId; }
            set
            {
                actionId = value;
            }
        }

        private string fillColor = "Gray";
        public string FillColor
        {
            get { return fillColor; }
            set
            {
                SetProperty<string>(ref fillColor, value);
            }
        }

        private string message = string.Empty;
        public string Message
        {
            get { return message; }
            set
            {
                SetProperty<string>(ref message, value);
            }
        }

        private string textColorMessage = "White";
        public String TextColorMessage
        {
            get { return textColorMessage; }
            set
            {
                SetProperty(ref textColorMessage, value);
            }
        }

        protected bool showRegretMessage = false;
        public bool ShowRegretMessage
        {
            get { return showRegretMessage; }
            set { showRegretMessage = value; }
        }

        /// <summary>
        /// Defaults to 5000 and is exposed through DismissTimeInMilli; setting it raises no
        /// notification.
        /// </summary>
        protected int dismissTimeInSeconds = 5000;
        public int DismissTimeInMilli
        {
            get { return dismissTimeInSeconds; }
            set { dismissTimeInSeconds = value; }
        }

        protected bool isSticky = false;
        public bool IsSticky
        {
            get { return isSticky; }
            // Assigning IsSticky, whether true or false, turns the action button on.
            set { isSticky = value; ShowActionButton = true; }
        }

        /// <summary>
        /// True while no action button is shown. It is worked out on each read and raises no change
        /// notification of its own.
        /// </summary>
        public bool IsInputTransparent
        {
            get { return !ShowActionButton; }
           
        }

        protected bool showIcon = false;
        public bool ShowIcon
        {
            get { return showIcon; }
            set { showIcon = value; }
        }
        
        ImageSource icon;
        public ImageSource Icon
        {
            get { return icon; }
            set { SetProperty<ImageSource>(ref icon, value); showIcon = true; }
        }

        protected bool showActionButton = false;
        public bool ShowActionButton
        {
            get { return showActionButton; }
            set { showActionButton = value; }
        }
        /// <summary>
        /// Defaults to "OK", but showActionButton starts false, so the button stays hidden until
        /// LabelActionButton, IsSticky or ShowActionButton is assigned.
        /// </summary>
        protected string labelActionButton = "OK";
        public string LabelActionButton
        {
            get { return labelActionButton; }
            // A blank or whitespace label hides the action button; any visible text shows it.
            set { labelActionButton = value; showActionButton = !string.IsNullOrWhiteSpace(labelActionButton); }
        }

        private string textColorActionButton = "Accent";
        public string TextColorActionButton
        {
            get { return textColorActionButton; }
            set
            {
                SetProperty(ref textColorActionButton, value);
            }
        }

        public Task<string> GetResult()
        {
            CallBackTaskCompletionSource = new TaskCompletionSource<string>();
            return CallBackTaskCompletionSource.Task;
        }

        /// <summary>
        /// Ends a pending GetResult as canceled when the bar goes away without its action (time
        /// out or background tap).
        /// </summary>
        public void CleanUp()
        {
            // TrySetCanceled does nothing to a task that is already finished, so calling this
            // after the action, or twice, raises no error.
            CallBackTaskCompletionSource?.TrySetCanceled();
            CallBackTaskCompletionSource = null;
        }

        public TaskCompletedCallBack CallBackDelegate
        {
            get { return taskCompletedCallBack; }
            set { taskCompletedCallBack = value; }
        }
        
        /// <summary>
        /// Returns true only when a delegate is registered; completing a pending Task on its own
        /// still returns false. The Task source is cleared after it first completes, but unlike in
        /// CleanUp the delegate is kept, so a second call invokes it again.
        /// </summary>
        public bool OnSnackBarAction ()
        {
            if (CallBackTaskCompletionSource != null)
            {
                CallBackTaskCompletionSource.SetResult(ActionId);
                CallBackTaskCompletionSource = null;
            }

            if (CallBackDelegate != null)
            {
                if (!string.IsNullOrWhiteSpace(ActionId))
                    CallBackDelegate(ActionId);
                else
                    CallBackDelegate("OnSnackBarAction");

                return true;
            } 
            return false;

        }

        #region INotifyPropertyChanged Implementation
        /// <summary>
        /// Ignores an equal value and returns false; otherwise it stores the value, runs onChanged,
        /// then raises PropertyChanged named after the calling property.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
        [CallerMemberName] string propertyName = "",
        Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            if (onChanged != null)
                onChanged();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the event to a local means an unsubscribe between the check and the invoke
            // cannot cause a call on null.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
} 
