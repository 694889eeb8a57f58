/*
 * Holds the shared bindable state of a popup: a title and subtitle, an icon, three optional
 * buttons with their labels and text colors, a fill color and a completion callback. Most setters
 * go through SetProperty, which stores the value and raises PropertyChanged only when it differs,
 * so a bound view refreshes only on real changes. Several setters also work out a visibility flag
 * from their value, so assigning a label, subtitle or icon is enough to show or hide the matching
 * element. CallBackDelegate and PopupKey are plain properties with no notification, for derived
 * view models to use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Popups.Helpers;
using Xamarin.Forms;

namespace Popups.ViewModels
{
    public class PopupBaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Signature of the completion callback: the selection that ended the popup plus a result
        /// object, which PopupDialogViewModel passes as null at each of its call sites.
        /// </summary>
        public delegate void TaskCompletedCallBack(Models.SelectionType type, object taskResult);
        public TaskCompletedCallBack CallBackDelegate { get; set; } = null;

        public string PopupKey { get; set; }

        private string fillColor = "White";
        public string FillColor
        {
            get { return fillColor; }
            set
            {
                SetProperty<string>(ref fillColor, value);
            }
        }

        private string title = string.Empty;
        public string Title
        {
            get { return title; }
            // Any assignment, even an empty string, marks the title as shown; ShowTitle is not
            // worked out from the text the way ShowSubtitle is.
            set { 
                SetProperty<string>(ref title, value);
                ShowTitle = true;
            }
        }

        protected bool showTitle = false;
        public bool ShowTitle
        {
            // The flag setters here write the field directly instead of calling SetProperty, so a
            // bound view gets no PropertyChanged when only this flag changes.
            get { return showTitle; }
            set { showTitle = value; }
        }

        protected bool showSubtitle = false;
        public bool ShowSubtitle
        {
            get { return showSubtitle; }
            set { showSubtitle = value; }
        }

        string subtitle = string.Empty;
        public string Subtitle
        {
            get { return subtitle; }
            set { 
                SetProperty<string>(ref subtitle, value);
                // A subtitle of only whitespace counts as absent: "  " is stored, but ShowSubtitle
                // becomes false.
                ShowSubtitle = !string.IsNullOrWhiteSpace(subtitle);
            }
        }

        protected bool showIcon = false;
        public bool ShowIcon
        {
            get { return showIcon; }
            set { showIcon = value; }
        }

        ImageSource icon = null;
        public ImageSource Icon
        {
            get { return icon; }
            // Writes the showIcon field rather than going through ShowIcon, so the flag tracks
            // whether an icon is present: null hides it and any source shows it.
            set { SetProperty<ImageSource>(ref icon, value); showIcon = icon != null; }
        }

        protected bool showNeuteralButton = false;
        public bool ShowNeuteralButton
        {
            get { return showNeuteralButton; }
            set { 
                SetProperty<bool>(ref showNeuteralButton, value);
            }
        }

        protected bool showPositiveButton = false;
        public bool ShowPositiveButton
        {
            get { return showPositiveButton; }
            set { 
                SetProperty<bool>(ref showPositiveButton, value);
            }
        }

        protected bool showNegativeButton = false;
        public bool ShowNegativeButton
        {
            get { return showNegativeButton; }
            set { 
                SetProperty<bool>(ref showNegativeButton, value);
            }
        }

        protected string labelNeuteralButton = "";
        public string LabelNeuteralButton
        {
            get { return labelNeuteralButton; }
            // Stores the label without notifying, then sets visibility through ShowNeuteralButton,
            // which does raise PropertyChanged; "OK" shows the button, while "" or " " hides it.
            set { labelNeuteralButton = value; ShowNeuteralButton = !string.IsNullOrWhiteSpace(labelNeuteralButton); }
        }

        protected string labelPositiveButton = "";
        public string LabelPositiveButton
        {
            get { return labelPositiveButton; }
            // Same rule as the neutral button: a blank label hides the positive button.
            set { labelPositiveButton = value; ShowPositiveButton = !string.IsNullOrWhiteSpace(labelPositiveButton); }
        }
         
        protected string labelNegativeButton = "";
        public string LabelNegativeButton
        {
            get { return labelNegativeButton; }
            // Same rule again: a blank label hides the negative button.
            set { labelNegativeButton = value; ShowNegativeButton = !string.IsNullOrWhiteSpace(labelNegativeButton); }
        }

        /// <summary>
        /// Chosen once per instance when it is created: the DialogHelper iOS blue on iOS, otherwise
        /// a gray hex value.
        /// </summary>
        private string textColorNegativeButton = Device.RuntimePlatform.Equals(Device.iOS) ? DialogHelper.iOSBlueColorHex : "#696969";
        public string TextColorNegativeButton
        {
            get { return textColorNegativeButton; }
            set
            {
                SetProperty(ref textColorNegativeButton, value);
            }
        }

        /// <summary>
        /// Off iOS, the positive button defaults to the named color "Accent" instead of a hex
        /// value.
        /// </summary>
        private string textColorPositiveButton = Device.RuntimePlatform.Equals(Device.iOS) ? DialogHelper.iOSBlueColorHex : "Accent";
        public string TextColorPositiveButton
        {
            get { return textColorPositiveButton; }
            set
            {
                SetProperty(ref textColorPositiveButton, value);
            }
        }

        private string textColorNeuteralButton = Device.RuntimePlatform.Equals(Device.iOS) ? DialogHelper.iOSBlueColorHex : "#696969";
        public string TextColorNeuteralButton
        {
            get { return textColorNeuteralButton; }
            set
            {
                SetProperty(ref textColorNeuteralButton, value);
            }
        }

        private string textColorTitle = "Black";
        public string TextColorTitle
        {
            get { return textColorTitle; }
            set
            {
                SetProperty(ref textColorTitle, value);
            }
        }

        private string textColorSubtitle = "Gray";
        public string TextColorSubtitle
        {
            get { return textColorSubtitle; }
            set
            {
                SetProperty(ref textColorSubtitle, value);
            }
        }
         
        #region INotifyPropertyChanged Implementation
        /// <summary>
        /// Returns true only when the stored value changed. onChanged runs after the store but
        /// before PropertyChanged, so both see the new value. CallerMemberName fills propertyName
        /// with the calling property's name, for example "Title".
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
        [CallerMemberName] string propertyName = "",
        Action onChanged = null)
        {
            // The default comparer compares strings by value and treats two nulls as equal, so
            // assigning an equal value returns false and raises no event.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;

            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the event to a local means a handler that unsubscribes between the null
            // check and the invoke cannot cause a call on null.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
