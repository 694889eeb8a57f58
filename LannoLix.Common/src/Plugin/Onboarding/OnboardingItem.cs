/*
 * Holds the text, image, colors and layout settings for one onboarding page as an object a view
 * can bind to. Most property setters go through SetProperty, which stores the value and raises
 * PropertyChanged only when it differs, so bound views update on real changes only.
 * SubtitleTextColor, ShowSubtitle and IsOnboardingTaskStep are computed on each read and raise no
 * event of their own. Position and the font sizes can be set only from inside the assembly, and
 * the task flags and dialog text are plain properties with no change notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Plugin.Onboarding
{
    public class OnboardingItem : INotifyPropertyChanged
    {
        #region Private fields

        private string title;
        private string subtitle;
        private string description;
        public string image;
        private Color titleTextColor;
        private Color descriptionTextColor;
        private StackOrientation orientation;
        private TextAlignment horizontalTextAlignment;
        private double layoutImageSize;
        private double textLayoutHeight;
        private double textLayoutWidth;
        private LayoutOptions textLayoutVerticalOptions;
        private LayoutOptions textLayoutHorizontalOptions;
        private Thickness contentLayoutPadding;
        #endregion

        #region Public Properties

        /// <summary>
        /// Only code inside this assembly can assign it, and assigning it raises no
        /// PropertyChanged.
        /// </summary>
        public int Position { get; internal set; }

        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        public string Subtitle
        {
            get { return subtitle; }
            set { SetProperty(ref subtitle, value); }
        }

        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        public string Image
        {
            get { return image; }
            set { SetProperty(ref image, value); }
        }

        /// <summary>
        /// These flags are plain auto-properties, so a view bound to them is not told when they
        /// change.
        /// </summary>
        public bool IsTaskDone { get; set; }
        public bool IsTaskRequired { get; set; }

        public object OnboardingTask { get; set; }
        /// <summary>
        /// True whenever any task object is attached; no event fires when OnboardingTask is
        /// reassigned.
        /// </summary>
        public bool IsOnboardingTaskStep => OnboardingTask != null;

        public string TaskDialogText { get; set; }

        public Color TitleTextColor
        {
            get { return titleTextColor; }
            set { SetProperty(ref titleTextColor, value); }
        }

        /// <summary>
        /// Scales the title color's alpha by 0.9, so a fully opaque title color gives a subtitle
        /// alpha of 0.9. Changing TitleTextColor raises an event only for TitleTextColor, not for
        /// this value.
        /// </summary>
        public Color SubtitleTextColor => TitleTextColor.MultiplyAlpha(0.9);

        public Color DescriptionTextColor
        {
            get { return descriptionTextColor; }
            set { SetProperty(ref descriptionTextColor, value); }
        }

        /// <summary>
        /// False for a null, empty or whitespace-only subtitle, so a subtitle of " " stays hidden.
        /// </summary>
        public bool ShowSubtitle => !string.IsNullOrWhiteSpace(Subtitle);

        public StackOrientation Orientation
        {
            get { return orientation; }
            set { SetProperty(ref orientation, value); }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get { return horizontalTextAlignment; }
            set { SetProperty(ref horizontalTextAlignment, value); }
        }

        public double LayoutImageSize
        {
            get { return layoutImageSize; }
            set { SetProperty(ref layoutImageSize, value); }
        }

        public double TextLayoutHeight
        {
            get { return textLayoutHeight; }
            set { SetProperty(ref textLayoutHeight, value); }
        }

        public double TextLayoutWidth
        {
            get { return textLayoutWidth; }
            set { SetProperty(ref textLayoutWidth, value); }
        }

        public LayoutOptions TextLayoutVerticalOptions
        {
            get { return textLayoutVerticalOptions; }
            set
            {
                SetProperty(ref textLayoutVerticalOptions, value);
            }
        }

        public LayoutOptions TextLayoutHorizontalOptions
        {
            get { return textLayoutHorizontalOptions; }
            set
            {
                SetProperty(ref textLayoutHorizontalOptions, value);
            }
        }

        public Thickness ContentLayoutPadding
        {
            get { return contentLayoutPadding; }
            set
            {
                SetProperty(ref contentLayoutPadding, value);
            }
        }

        /// <summary>
        /// Font sizes can be assigned only from inside the assembly and raise no change
        /// notification.
        /// </summary>
        public double LargeFontSize { get; internal set; }

        public double MediumFontSize { get; internal set; }

        public double SmallFontSize { get; internal set; }

        #endregion

        /// <summary>
        /// Compares with the type's default equality comparer. An equal value returns false with no
        /// callback and no event. Otherwise the value is stored, onChanged runs, and then the event
        /// fires. Called from the Title setter, the caller name makes the event report "Title".
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "",
            System.Action onChanged = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// With no argument, the calling member's name is filled in. PropertyChanged is null when
        /// nothing is subscribed, so the call is skipped.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
