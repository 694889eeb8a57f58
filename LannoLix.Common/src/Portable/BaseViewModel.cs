using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LannoLix.Common.Resources;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    /// <summary>
    /// Base of the page view models: title, icon, busy state, loading and error texts, colours and
    /// the size values the pages bind, with change notification.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public BaseViewModel()
        {
        }

        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        string description = string.Empty;
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        string icon;
        public string Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value); }
        }

        Color backgroundColor = Color.Default;
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { SetProperty(ref backgroundColor, value); }
        }

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        bool canLoadMore = true;
        /// <summary>
        /// Pages load their items on appearing only while this is true.
        /// </summary>
        public bool CanLoadMore
        {
            get { return canLoadMore; }
            set { SetProperty(ref canLoadMore, value); }
        }

        string loadingMessage;
        public string LoadingMessage
        {
            get { return loadingMessage; }
            set { SetProperty(ref loadingMessage, value, onChanged: () => OnPropertyChanged(nameof(ShowLoadingMessage))); }
        }

        public bool ShowLoadingMessage => !string.IsNullOrWhiteSpace(LoadingMessage);

        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }

        Color indicatorColor = AppConfigResources.ColorAccent;
        public Color IndicatorColor
        {
            get { return indicatorColor; }
            set { SetProperty(ref indicatorColor, value); }
        }

        public int LargeFontSize { get; set; } = AppConfigResources.LargeFontSize;
        public int MediumFontSize { get; set; } = AppConfigResources.MediumFontSize;
        public int SmallFontSize { get; set; } = AppConfigResources.SmallFontSize;
        public int LabelSize { get; set; } = AppConfigResources.IconButtonLabelSize;
        public int IconSize { get; set; } = AppConfigResources.IconSize;
        /// <summary>
        /// Half the icon size, so framed icons are round.
        /// </summary>
        public int IconRadius => IconSize / 2;

        /// <summary>
        /// Returns false, and neither runs onChanged nor notifies, when the value is equal to the
        /// current one.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", System.Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
