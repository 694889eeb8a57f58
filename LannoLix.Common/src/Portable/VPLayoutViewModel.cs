/*
 * Holds everything a VP layout card and its floating navigation bind to. Most values are plain
 * properties seeded from AppConfigResources and read when bound. Only the texts, the type image,
 * the FAB values and the action slots raise change notifications. Content and page actions live in
 * two fixed five-slot collections: the constructor fills them, callers replace slots through the
 * Set methods, and each replacement raises notifications for the named slot and the bar flags.
 * Derived flags such as ShowContentThumbnail are recomputed on every read.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    /// <summary>
    /// View model of the VP layout card (VPLayoutContentView) and its floating navigation
    /// (FloatingNavigationView): page background, thumbnail, content box with texts and up to five
    /// content actions, FAB, floating buttons and up to five page actions. Sizes and margins start
    /// at the AppConfigResources values.
    /// </summary>
    public class VPLayoutViewModel : BaseViewModel
    {
        /// <summary>
        /// Number of slots in the content and page action bars (ContentAction0..4, PageAction0..4).
        /// </summary>
        public const int ActionSlotCount = 5;

        public VPLayoutViewModel()
        {
            // Every slot starts as an empty TapAction, so ContentAction0..4 and PageAction0..4 can
            // be read at once without an index error. The handlers below are attached only after
            // this loop, so filling the slots raises nothing.
            for (int i = 0; i < ActionSlotCount; i++)
            {
                TapContentActions.Add(new TapAction());
                TapPageActions.Add(new TapAction());
            }
            // Replacing a slot notifies the binding of that slot and of the bar visibility.
            TapContentActions.CollectionChanged += (s, e) => OnActionsChanged(e, "ContentAction", nameof(ShowContentActionBar));
            TapPageActions.CollectionChanged += (s, e) => OnActionsChanged(e, "PageAction", nameof(ShowPageActionBar));
        }

        /// <summary>
        /// Replacing content slot 2 reports NewStartingIndex 2 and raises "ContentAction2".
        /// Removals and resets report -1, and an Add past the fifth slot falls outside the range,
        /// so those raise only the bar flags. ShowPageActionBarLabels is raised for changes in
        /// either collection.
        /// </summary>
        void OnActionsChanged(NotifyCollectionChangedEventArgs e, string slotName, string barName)
        {
            if (e.NewStartingIndex >= 0 && e.NewStartingIndex < ActionSlotCount)
                OnPropertyChanged(slotName + e.NewStartingIndex);
            OnPropertyChanged(barName);
            OnPropertyChanged(nameof(ShowPageActionBarLabels));
        }

        public int Id { get; set; }

        /// <summary>
        /// The page icon (tab or menu), as an image source.
        /// </summary>
        public new ImageSource Icon { get; set; }

        #region Commands

        /// <summary>
        /// These commands are plain properties that raise no notification, so assign them before
        /// the view binds.
        /// </summary>
        public ICommand TapCommand { get; set; }
        public ICommand LayoutCommand { get; set; }
        public ICommand ActionBarToogleCommand { get; set; }

        #endregion

        #region Page background

        public ImageSource PageBackgroundImage { get; set; }
        /// <summary>
        /// Recomputed on each read from PageBackgroundImage, using the rules in HasImage.
        /// </summary>
        public bool ShowBackgroundImage => HasImage(PageBackgroundImage);
        public Color PageBackgroundColor { get; set; } = Color.Transparent;
        public bool ShowPageBackgroundImageFilterColor { get; set; }
        public Color PageBackgroundImageFilterColor { get; set; } = Color.Transparent;
        public ImageSource ContentErrorImage { get; set; }
        public AnimationData AnimationData { get; set; }

        #endregion

        #region Layout

        /// <summary>
        /// Width to height ratio of the thumbnail and text frames; 1.0 means "unset" and is replaced
        /// by the view's aspect on the first layout.
        /// </summary>
        public double ContentLayoutRatio { get; set; } = AppConfigResources.VPLayoutAspectRatio;
        public double ContentThumbnailLayoutLandscapeSizeRatio { get; set; } = AppConfigResources.VPLayoutLandscapeSizeRatio;
        public double ContentFrameLayoutLandscapeSizeRatio { get; set; } = AppConfigResources.VPLayoutLandscapeSizeRatio;
        public double ContentThumbnailLayoutRatioPortraitSizeRatio { get; set; } = AppConfigResources.VPLayoutPortraitSizeRatio;
        public double ContentFrameLayoutRatioPortraitSizeRatio { get; set; } = AppConfigResources.VPLayoutPortraitSizeRatio;
        public StackOrientation LanscapeLayoutOrientation { get; set; } = StackOrientation.Horizontal;
        public StackOrientation PortraitLayoutOrientation { get; set; } = StackOrientation.Vertical;
        public bool IgnoreThumbnailLayoutConstrains { get; set; }
        public bool IgnoreAllLandscapeLayoutConstrains { get; set; }
        public bool HasSafeAreaOffset { get; set; }
        public Thickness ContentSafeAreaOffsetPortrait { get; set; }
        public Thickness ContentSafeAreaOffsetLandscape { get; set; }
        public bool HasNativeTitlebar { get; set; } = true;

        /// <summary>
        /// True when there is anything for the floating navigation to show: the FAB, a floating
        /// button or the page action bar.
        /// </summary>
        public bool HasFloatingNavigation =>
            FabIsVisible || ShowPageActionBar ||
            new[] { FabNavAction0, FabNavAction1, FabClosePageAction, FabToggleActionbar }.Any(a => a?.IsVisible == true);

        #endregion

        #region Thumbnail

        public ImageSource ContentThumbnail { get; set; }
        /// <summary>
        /// Uses the same rules as the background: a file source needs a non-blank file name, and a
        /// URI source needs a URI.
        /// </summary>
        public bool ShowContentThumbnail => HasImage(ContentThumbnail);
        public Aspect ContentThumbnailAspectType { get; set; } = Aspect.AspectFit;
        public Thickness ContentThumbnailBorderWidth { get; set; } = AppConfigResources.ContentThumbnailMargins;
        public Color ContentThumbnailFrameColor { get; set; } = Color.Transparent;
        public Color ContentThumbnailColor { get; set; } = Color.Transparent;

        #endregion

        #region Content box

        string contentTitle;
        public string ContentTitle
        {
            get { return contentTitle; }
            set { SetProperty(ref contentTitle, value); }
        }

        string contentSubtitle;
        public string ContentSubtitle
        {
            get { return contentSubtitle; }
            // A subtitle change also notifies IsSubtitleTextVisible, which is derived from it.
            set { SetProperty(ref contentSubtitle, value, onChanged: () => OnPropertyChanged(nameof(IsSubtitleTextVisible))); }
        }

        string contentDescription;
        public string ContentDescription
        {
            get { return contentDescription; }
            set { SetProperty(ref contentDescription, value); }
        }

        /// <summary>
        /// A whitespace-only subtitle counts as absent, so the subtitle hides for "  " as well as
        /// for null.
        /// </summary>
        public bool IsSubtitleTextVisible => !string.IsNullOrWhiteSpace(ContentSubtitle);

        public Thickness ContentFrameBorderWidth { get; set; } = AppConfigResources.ContentFrameMargins;
        public Color ContentBoxBackgroundColor { get; set; } = Color.Transparent;
        public double ContentBoxTranslationX { get; set; }
        public double ContentBoxTranslationY { get; set; }
        public LayoutOptions ContentGravityHorizontal { get; set; } = LayoutOptions.Center;
        public LayoutOptions ContentGravityVertical { get; set; } = LayoutOptions.End;
        public Thickness ContentTitleBoxMargins { get; set; } = AppConfigResources.ContentTitleBoxMargins;
        public Thickness ContentTitleTextMargins { get; set; } = AppConfigResources.ContentTitleMargins;
        public Thickness ContentDescriptionTextMargins { get; set; } = AppConfigResources.ContentDescriptionMargins;
        public int ContentDescriptionTextMaxLines { get; set; } = AppConfigResources.ContentDescriptionTextMaxLines;

        /// <summary>
        /// Colour of all content texts and labels; the title, subtitle and description follow it.
        /// </summary>
        public Color ContentTextColor { get; set; } = Color.White;
        /// <summary>
        /// The three text colours are read-only copies of ContentTextColor and can't differ from
        /// it. ContentTextColor raises no notification, so set it before binding.
        /// </summary>
        public Color ContentTitleTextColor => ContentTextColor;
        public Color ContentSubtitleTextColor => ContentTextColor;
        public Color ContentDescriptionTextColor => ContentTextColor;

        ImageSource contentTypeImage;
        public ImageSource ContentTypeImage
        {
            get { return contentTypeImage; }
            set { SetProperty(ref contentTypeImage, value); }
        }
        public Thickness ContentTypeImageMargin { get; set; } = new Thickness(0, 0, 8, 0);
        public int ContentTypeImageSize { get; set; } = AppConfigResources.ContentIconSize;
        /// <summary>
        /// The tap action that belongs to the content type image.
        /// </summary>
        public string ContentTypeImageTapAction { get; set; }

        /// <summary>
        /// Sets the image, its tap action and its margin together and returns this view model for
        /// chaining; only the image setter notifies.
        /// </summary>
        public VPLayoutViewModel SetContentTypeImage(ImageSource image, string tapAction, Thickness margin)
        {
            ContentTypeImage = image;
            ContentTypeImageTapAction = tapAction;
            ContentTypeImageMargin = margin;
            return this;
        }

        /// <summary>
        /// Shortens the content texts to the given lengths (see TextHelper.ShortenText); blank texts
        /// stay as they are.
        /// </summary>
        public void TrimContentTexts(int contentDescriptionTrimLength, int contentSubtitleTrimLength, int contentTitleTrimLenth)
        {
            // Trim runs before ShortenText, so surrounding spaces don't count toward the length.
            // Each text is written back through its setter, which notifies the view.
            ContentDescription = TextHelper.ShortenText(ContentDescription?.Trim(), contentDescriptionTrimLength);
            ContentSubtitle = TextHelper.ShortenText(ContentSubtitle?.Trim(), contentSubtitleTrimLength);
            ContentTitle = TextHelper.ShortenText(ContentTitle?.Trim(), contentTitleTrimLenth);
        }

        #endregion

        #region Content actions

        /// <summary>
        /// The code here replaces slots but never adds or removes them, so the collection keeps the
        /// five slots made in the constructor.
        /// </summary>
        public ObservableCollection<TapAction> TapContentActions { get; } = new ObservableCollection<TapAction>();
        public TapAction ContentAction0 => TapContentActions[0];
        public TapAction ContentAction1 => TapContentActions[1];
        public TapAction ContentAction2 => TapContentActions[2];
        public TapAction ContentAction3 => TapContentActions[3];
        public TapAction ContentAction4 => TapContentActions[4];
        /// <summary>
        /// True when any slot is visible; a null slot counts as hidden.
        /// </summary>
        public bool ShowContentActionBar => TapContentActions.Any(a => a?.IsVisible == true);
        public Color ContentActionBarColor { get; set; } = Color.Transparent;
        public Thickness ContentActionBarPadding { get; set; } = AppConfigResources.ContentActionBarPadding;
        public double ContentActionLabelSpacing { get; set; } = 4;

        /// <summary>
        /// An index outside 0..4 is silently ignored. A null action becomes an empty TapAction, so
        /// this path never stores null, and the replacement raises the slot and bar notifications
        /// through OnActionsChanged.
        /// </summary>
        public void SetContentAction(int index, TapAction action)
        {
            if (index >= 0 && index < TapContentActions.Count)
                TapContentActions[index] = action ?? new TapAction();
        }

        /// <summary>
        /// The icon of the content action that opens the language dialog.
        /// </summary>
        public ImageSource ContentLanguageImage
        {
            // Finds the first slot whose Action string matches; with no such slot the getter
            // returns null.
            get { return GetContentActionIcon("TapActionLanguageDialog"); }
            // The setter changes the icon on every matching slot, not just the first, and does
            // nothing when no slot matches.
            set { SetContentActionIcon("TapActionLanguageDialog", value); }
        }

        /// <summary>
        /// The icon of the content action that opens the audience dialog.
        /// </summary>
        public ImageSource ContentAudienceImage
        {
            get { return GetContentActionIcon("TapActionAudienceDialog"); }
            set { SetContentActionIcon("TapActionAudienceDialog", value); }
        }

        ImageSource GetContentActionIcon(string action)
        {
            return TapContentActions.FirstOrDefault(a => a?.Action == action)?.Icon;
        }

        void SetContentActionIcon(string action, ImageSource icon)
        {
            foreach (var tapAction in TapContentActions.Where(a => a?.Action == action))
                tapAction.SetIcon(icon);
        }

        #endregion

        #region FAB

        ImageSource fabIcon;
        public ImageSource FabIcon
        {
            get { return fabIcon; }
            set { SetProperty(ref fabIcon, value); }
        }

        string fabTapAction;
        public string FabTapAction
        {
            get { return fabTapAction; }
            // Changing the tap action also notifies FabIsVisible, which depends only on this
            // value.
            set { SetProperty(ref fabTapAction, value, onChanged: () => OnPropertyChanged(nameof(FabIsVisible))); }
        }

        /// <summary>
        /// The FAB shows only when it has an action to send.
        /// </summary>
        public bool FabIsVisible => !string.IsNullOrWhiteSpace(FabTapAction);

        Color fabColor = AppConfigResources.ColorAccent;
        public Color FabColor
        {
            get { return fabColor; }
            // FabLabelColor is derived from this colour on each read, so a colour change notifies
            // it too.
            set { SetProperty(ref fabColor, value, onChanged: () => OnPropertyChanged(nameof(FabLabelColor))); }
        }

        public Thickness FabMargin { get; set; } = AppConfigResources.FabMargin;
        public LayoutOptions FabGravityHorizontal { get; set; } = LayoutOptions.End;
        public LayoutOptions FabGravityVertical { get; set; } = LayoutOptions.End;

        /// <summary>
        /// Sets the horizontal and vertical gravity of the FAB at once.
        /// </summary>
        public LayoutOptions FabGravity
        {
            // Write-only: one value sets both axes, so LayoutOptions.Center centres the FAB both
            // ways. Set the two properties directly when they should differ.
            set
            {
                FabGravityHorizontal = value;
                FabGravityVertical = value;
            }
        }

        public int FabSize { get; set; } = AppConfigResources.FabSize;
        /// <summary>
        /// Half the size by integer division: 56 gives 28, and an odd 41 gives 20.
        /// </summary>
        public int FabRadius => FabSize / 2;
        public int FabIconSize { get; set; } = AppConfigResources.FabIconSize;
        public Thickness FabIconMargin { get; set; } = new Thickness(0);

        string fabLabel;
        public string FabLabel
        {
            get { return fabLabel; }
            set { SetProperty(ref fabLabel, value, onChanged: () => OnPropertyChanged(nameof(HasFabLabel))); }
        }

        public bool HasFabLabel => !string.IsNullOrWhiteSpace(FabLabel);
        public Color FabLabelColor => ColorHelper.GetThemeBasedForegroundColor(FabColor);
        public Thickness FabLabelMargin { get; set; } = AppConfigResources.FabLabelMargin;
        public int FabLabelSize { get; set; } = AppConfigResources.FabLabelSize;

        #endregion

        #region Floating buttons and page actions

        /// <summary>
        /// The floating buttons start as empty TapActions. Swapping one raises no notification, and
        /// HasFloatingNavigation reads their IsVisible on each call, treating null as hidden.
        /// </summary>
        public TapAction FabNavAction0 { get; set; } = new TapAction();
        public TapAction FabNavAction1 { get; set; } = new TapAction();
        public TapAction FabClosePageAction { get; set; } = new TapAction();
        public TapAction FabToggleActionbar { get; set; } = new TapAction();

        public ObservableCollection<TapAction> TapPageActions { get; } = new ObservableCollection<TapAction>();
        public TapAction PageAction0 => TapPageActions[0];
        public TapAction PageAction1 => TapPageActions[1];
        public TapAction PageAction2 => TapPageActions[2];
        public TapAction PageAction3 => TapPageActions[3];
        public TapAction PageAction4 => TapPageActions[4];
        public Color PageActionBarColor { get; set; } = Color.Transparent;
        public Thickness PageActionBarPadding { get; set; } = AppConfigResources.PageActionBarPadding;
        public double PageActionLabelSpacing { get; set; } = 4;
        public bool ShowPageActionBar => TapPageActions.Any(a => a?.IsVisible == true);
        /// <summary>
        /// The page action bar is toggled by its own floating button when that button is shown.
        /// </summary>
        public bool ShowPageActionBarToggle => ShowPageActionBar && FabToggleActionbar?.IsVisible == true;
        /// <summary>
        /// True only when a visible page action has a non-blank label; labels on hidden slots don't
        /// count.
        /// </summary>
        public bool ShowPageActionBarLabels => TapPageActions.Any(a => a?.IsVisible == true && !string.IsNullOrWhiteSpace(a.Label));
        public bool IsPageActionBarToggeled { get; set; }
        public bool IsPageActionBarFloating { get; set; }

        /// <summary>
        /// Returns false when the index is not one of the page action slots.
        /// </summary>
        public bool SetPageAction(int index, TapAction action)
        {
            if (index < 0 || index >= TapPageActions.Count)
                return false;
            // As in SetContentAction, null is stored as an empty TapAction, and the replacement
            // raises the slot and bar notifications.
            TapPageActions[index] = action ?? new TapAction();
            return true;
        }

        public TapAction GetPageAction(int index)
        {
            // Returns null outside 0..4 instead of throwing, whereas the PageAction0..4 properties
            // index the collection directly.
            return index >= 0 && index < TapPageActions.Count ? TapPageActions[index] : null;
        }

        #endregion

        static bool HasImage(ImageSource source)
        {
            // A file source with a blank name, or a URI source without a URI, counts as no image.
            // Any other non-null source counts as an image, and null counts as none.
            if (source is FileImageSource file) return !string.IsNullOrWhiteSpace(file.File);
            if (source is UriImageSource uri) return uri.Uri != null;
            return source != null;
        }
    }
}
