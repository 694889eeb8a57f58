/*
 * Builds and runs a guide landing page. A static factory turns an optional PageConfig into a
 * VPLayoutViewModel with colors, fonts, a floating action button and an action button bar, then
 * wraps it in a SingleGuidePage. Taps arrive in OnTapped as action strings, which open the guide,
 * close a modal copy of the page, or show the audience and language dialogs. The button bar
 * depends on the current audience and language, so SetupButtonOptions rebuilds it after those
 * dialogs and whenever the page appears. If the forum configuration is not ready on appearance, a
 * one-shot change handler rebuilds the bar once the configuration arrives.
 */
using Forum.Models;
using Forum.Models.AppConfig;
using Forum.Models.Guide;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Portable.Views;
using LannoLix.Util.Helpers;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static LannoLix.Portable.EmbeddedResources;

using static LannoLix.Common.Helpers.Constants;
using static LannoLix.Common.LannoLixImpl;

namespace LannoLix.Common.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class SingleGuidePage : LandingPage
    {
        public PageConfig PageInfo { get; set; }

        public bool IsModalPage { get; private set; }

        Exhibition ExhibitionGuide { get; set; }

        public SingleGuidePage(PageConfig pageInfo, Portable.VPLayoutViewModel viewModel, bool isModalPage = false, Exhibition exhibition = null) : base(viewModel)
        {
            IsModalPage = isModalPage;
            PageInfo = pageInfo;
            ExhibitionGuide = exhibition;
        }

        public static SingleGuidePage CreateGuideLandingPage(string StartForumLabel, PageConfig localizedGuidesPageInfo, Exhibition exhibition = null, bool isModulPage = false)
        {
            // Colors fall back in a chain. The box color uses PageBackgroundColor or else
            // ColorWindowBackground, and the content background uses PageInfoColor or else that
            // box color, each with 0.7 as the third argument. A null page config takes both
            // defaults.
            Color defaultBoxColor = ColorHelper.ColorValidateHexColorAndAlpha(localizedGuidesPageInfo?.PageBackgroundColor, AppConfigResources.ColorWindowBackground, 0.7);
            Color backgroundColor = ColorHelper.ColorValidateHexColorAndAlpha(localizedGuidesPageInfo?.PageInfoColor, defaultBoxColor, 0.7);

            Portable.VPLayoutViewModel viewData = new Portable.VPLayoutViewModel
            {
                Title = localizedGuidesPageInfo?.PageTitle,
                PageBackgroundColor = defaultBoxColor,
                ContentTitle = localizedGuidesPageInfo?.PageInfoTitle,
                ContentDescription = localizedGuidesPageInfo?.PageInfoDescription,
                ContentSubtitle = localizedGuidesPageInfo?.PageInfoSubtitle,
                ContentThumbnail = localizedGuidesPageInfo?.PageInfoHeroImage,
                ContentLayoutRatio = 1,
                ContentThumbnailAspectType = Aspect.AspectFill,
                ContentThumbnailBorderWidth = new Thickness(0),

                ContentBoxBackgroundColor = backgroundColor,
                ContentSafeAreaOffsetPortrait = new Thickness(0, 0, 0, 16),
                ContentSafeAreaOffsetLandscape = new Thickness(0, 0, 32, 0),
                HasSafeAreaOffset = PagesHasiOSSafeAreaOffset,
                ContentActionBarPadding = AppConfigResources.ContentActionBarPaddingFullScreen,
                ContentDescriptionTextMaxLines = AppConfigResources.ContentDescriptionTextMaxLinesFullscreen
            };

            bool isPhone = Device.Idiom == TargetIdiom.Phone;
            // On tablets and desktops the thumbnail layout limits are dropped. Modal pages on iOS
            // also drop landscape limits and stack vertically in landscape.
            if (!isPhone)
            {
                viewData.IgnoreThumbnailLayoutConstrains = true;
                if (Device.RuntimePlatform == Device.iOS && isModulPage)
                {
                    viewData.IgnoreAllLandscapeLayoutConstrains = true;
                    viewData.LanscapeLayoutOrientation = StackOrientation.Vertical;
                }
            }

            // The text color is PageInfoTextColor, or failing that a theme foreground picked for
            // the background. It is then checked for contrast against the background, with 0.69 as
            // the last argument.
            Color contrastTextColor = ColorHelper.ValidateBackgroundColorContrast(ColorHelper.ColorValidateHexColorAndAlpha(localizedGuidesPageInfo?.PageInfoTextColor, ColorHelper.GetThemeBasedForegroundColor(backgroundColor), 0.7), backgroundColor, 0.69);
            viewData.ContentTextColor = contrastTextColor;

            // A null description gives a null length, and a lifted comparison with null is false,
            // so fonts stay as they are. A description within MaxTextLengthInfoDescription on a
            // larger screen raises all three font sizes by 2.
            if (!IsDeviceScreenSmall && viewData.ContentDescription?.Length <= AppConfigResources.MaxTextLengthInfoDescription)
            {
                viewData.LargeFontSize += 2;
                viewData.MediumFontSize += 2;
                viewData.SmallFontSize += 2;
            }

            // populate the view's additional header content with configurable labels and actions...
            viewData.SetContentTypeImage(GetEmbeddedImage(SHARED_ICON_NEARBY), "TapActionInfoDialog", new Thickness(4));

            // ... and configure action buttons
            viewData = SetupButtonOptions(viewData, isModulPage);

            // configure GFAB
            viewData.FabIcon = GetEmbeddedImage(SHARED_ICON_EXPLORING);
            // An empty label keeps the model's default FAB label.
            if (!String.IsNullOrEmpty(StartForumLabel))
                viewData.FabLabel = StartForumLabel;
            // This action string reaches OnTapped, which opens the guide detail.
            viewData.FabTapAction = "TapActionOpenGuidePage";
            viewData.FabGravity = LayoutOptions.End;
            viewData.FabColor = AppConfigResources.ColorAccent;

            return new Pages.SingleGuidePage(localizedGuidesPageInfo, viewData, isModulPage, exhibition);
        }

        public override async void OnTapped(object s)
        {
            // Taps are ignored while the guide is opening, so repeated taps cannot start a second
            // open.
            if (ViewModel.IsBusy)
                return;

            // A null action falls to the default branch and is passed on to the base handler.
            String t = (String)s;
            switch (t)
            {
                case "TapActionAudienceDialog":
                    // The dialog runs only when an audience choice exists. Its result tells
                    // whether the bar must be rebuilt to show the new symbol.
                    if (IsAudienceSelectionAvailable())
                    {
                        // show options dialog for content audience
                        bool rebuildView = await GuideContentHelper.ShowAllContentAudienceDialog();
                        // The rebuild updates only the button bar.
                        if (rebuildView)
                            SetupButtonOptions(ViewModel, IsModalPage);
                    }
                    break;

                case "TapActionCloseGuidePage":
                    {
                        // The page is popped only when the top modal is a SingleGuidePage, so a
                        // tap on a non-modal instance does nothing.
                        if (Navigation?.ModalStack?.LastOrDefault() is Pages.SingleGuidePage)
                        {
                            await Navigation.PopModalAsync();
                        }
                    }
                    break;

                case "TapActionOpenGuidePage":
                    // show guide detail page
                    ViewModel.IsBusy = true;
                    // The guide opens in the root page's Detail. If the main page is not a
                    // RootPage nothing opens, but IsBusy is still reset below.
                    RootPage r = AppInstance?.MainPage as RootPage;
                    if (r != null)
                        await OpenGuide(r.Detail, PageInfo, GUIDE_ACTION_INIT, ExhibitionGuide);

                    ViewModel.IsBusy = false;
                    break;

                case "TapActionLanguageDialog":
                    if (IsLanguageSelectionAvailable())
                    {
                        // show options dialog for content language
                        bool rebuildView = await GuideContentHelper.ShowAllContentLanguagesDialog();
                        // As with audience, only the bar is rebuilt. The model is edited in place,
                        // so the return value need not be reassigned.
                        if (rebuildView)
                            SetupButtonOptions(ViewModel, IsModalPage);
                    }
                    break;

                default:
                    base.OnTapped(s);
                    break;

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Rebuilding on each appearance keeps the bar in step with the current audience and
            // language.
            UpdateGuideSetup();
        }

        protected override void OnDisappearing()
        {
            // Removes the handler if the page leaves before the configuration arrived. The handler
            // also removes itself once it has run.
            ForumConfigurationChanged -= OnForumConfigurationChanged;
            base.OnDisappearing();
        }

        static Portable.VPLayoutViewModel SetupButtonOptions(Portable.VPLayoutViewModel vd, bool isModalPage = false)
        {
            if (vd == null)
                return null;

            // A symbol with a URL becomes the button icon through the implicit
            // string-to-ImageSource conversion. A missing or blank URL falls back to the embedded
            // icon.
            string symbolUrl = GuideContentHelper.SetSymbolParameters(ContentAudience?.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
            ImageSource actionAudiences = String.IsNullOrWhiteSpace(symbolUrl) ?
                GetEmbeddedImage(SHARED_ICON_AUDIENCE) : (ImageSource)symbolUrl;

            string symbolUrl2 = GuideContentHelper.SetSymbolParameters(ContentLanguage?.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
            ImageSource actionLanguages = String.IsNullOrWhiteSpace(symbolUrl2) ? 
                GetEmbeddedImage(SHARED_ICON_LANGUAGE) : (ImageSource)symbolUrl2;

            // configure the action button bar contents
            for (int i = 0; i < vd.TapContentActions.Count; i++)
            {
                // Every slot is reset to an empty auto-sized action first, so buttons from an
                // earlier build do not linger.
                vd.TapContentActions[i] = new TapAction(GridLength.Auto);
            }
            // This flag is true only when both audience and language are available; a modal page
            // forces it true below.
            bool isLanguageOrAudience = IsAudienceSelectionAvailable() && IsLanguageSelectionAvailable();

            // show close action
            if (isModalPage)
            {
                TapAction btnCloseGuidePage = new TapAction(
                    TextRes.Label_Action_Item_Back,
                    GetEmbeddedImage(SHARED_ICON_NAV_BACK),
                    "TapActionCloseGuidePage",
                    GridLength.Star)
                    .SetIconMargin(4);

                vd.SetContentAction(0, btnCloseGuidePage);

                // enable aligning for remaining items
                isLanguageOrAudience = true;
            }

            // show audience action
            if (IsAudienceSelectionAvailable())
            {
                TapAction btnGuideSelectAudience = new TapAction(
                    TextRes.Label_Action_Audiences,
                    actionAudiences,
                    "TapActionAudienceDialog",
                    GridLength.Star)
                    .SetIconMargin(4);
                // Slot choice, traced: both available and not modal puts audience in 1 and
                // language in 2. Audience alone and not modal puts it in 2. Modal with audience
                // alone puts close in 0 and audience in 1.
                vd.SetContentAction(isLanguageOrAudience ? 1 : 2, btnGuideSelectAudience);
            }

            // show language action
            if (IsLanguageSelectionAvailable())
            {
                TapAction btnGuideSelectLanguage = new TapAction(
                    TextRes.Label_Action_Languages,
                    actionLanguages,
                    "TapActionLanguageDialog",
                    GridLength.Star)
                    .SetIconMargin(4);
                vd.SetContentAction(2, btnGuideSelectLanguage);
            }

            // align language and audience action in the middle of the button bar
            if (isLanguageOrAudience)
                vd.TapContentActions[3] = new TapAction(GridLength.Star);

            return vd;
        }

        void OnForumConfigurationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Change events are ignored until GuideConfiguration is set.
            if (GuideConfiguration != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Unsubscribing first means the rebuild runs at most once per registration, on
                    // the main thread.
                    ForumConfigurationChanged -= OnForumConfigurationChanged;
                    UpdateGuideSetup();
                });
            }
        }

        void UpdateGuideSetup()
        {
            // trigger action after forum configuration has been loaded
            if (!RegisterConfigurationChangedHandler(OnForumConfigurationChanged))
                SetupButtonOptions(ViewModel, IsModalPage);
        }
    }
}
