/*
 * Backs a short banner message that has a fill color, message text and its color, an optional icon
 * and a dismiss time. Text and color setters notify bound views through the same SetProperty and
 * OnPropertyChanged pair used by the other popup view models, and only when the value really
 * changes. The dismiss time and the icon flag are plain fields with no notification.
 */
using Popups.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Popups.ViewModels
{
    public class PopupCroutonViewModel : INotifyPropertyChanged
    {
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

        /// <summary>
        /// Defaults to 4000 and is exposed through DismissTimeInMilli; setting it raises no
        /// PropertyChanged.
        /// </summary>
        protected int dismissTimeInSeconds = 4000;
        public int DismissTimeInMilli
        {
            get { return dismissTimeInSeconds; }
            set { dismissTimeInSeconds = value; }
        }

        protected bool showIcon = false;
        public bool ShowIcon
        {
            get { return showIcon; }
            set { showIcon = value; }
        }
        
        /// <summary>
        /// Defaults to the string "icon", but showIcon stays false until Icon is assigned.
        /// </summary>
        string icon = "icon";
        public string Icon
        {
            get { return icon; }
            // Any assignment, including null or empty, sets showIcon to true. It does so through
            // the field, so no notification is raised for ShowIcon.
            set { SetProperty<string>(ref icon, value); showIcon = true; }
        }

        #region INotifyPropertyChanged Implementation
        /// <summary>
        /// Ignores an equal value and returns false; otherwise it stores the value, runs onChanged,
        /// then raises PropertyChanged with the caller's property name.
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
            // Copying the event to a local keeps an unsubscribe between the check and the invoke
            // from causing a call on null.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            changed.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
