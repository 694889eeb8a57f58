using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LannoLix.Common.Resources;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    /// <summary>
    /// Base of the list and card models: id, texts, icon, colours and font sizes, with change
    /// notification for the properties bindings follow.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public BaseModel()
        {
        }

        public int Id { get; set; }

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
        /// <summary>
        /// An embedded resource name (starting with the resource assembly), a file name or a URL.
        /// </summary>
        public string Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value, onChanged: () => OnPropertyChanged(nameof(IconSource))); }
        }

        /// <summary>
        /// Icon as an image source: embedded resource names load from this assembly, other strings
        /// convert as a file or URI.
        /// </summary>
        public ImageSource IconSource
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Icon)) return null;
                if (Icon.StartsWith(EmbeddedResources.RESOURCE_ASSEMBLY)) return ImageSource.FromResource(Icon, typeof(BaseModel).Assembly);
                return Icon;
            }
        }

        Color textColor = Color.Default;
        public Color TextColor
        {
            get { return textColor; }
            set { SetProperty(ref textColor, value); }
        }

        Color titleColor = Color.Default;
        public Color TitleColor
        {
            get { return titleColor; }
            set { SetProperty(ref titleColor, value); }
        }

        Color loadingColor = Color.Default;
        public Color LoadingColor
        {
            get { return loadingColor; }
            set { SetProperty(ref loadingColor, value); }
        }

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        public int LargeFontSize { get; set; } = AppConfigResources.LargeFontSize;
        public int MediumFontSize { get; set; } = AppConfigResources.MediumFontSize;
        public int SmallFontSize { get; set; } = AppConfigResources.SmallFontSize;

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
