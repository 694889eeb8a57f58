/*
 * Builds an about screen from a page configuration and the current app config. The page gets a
 * title and background color, an optional logo and description text. The text color is checked for
 * contrast against the background and is reused for the social section. The social section is a
 * row of icons, one per site that has a URL; tapping an icon opens the site in the device browser
 * or in an in-app web page. Spacing depends on device idiom, screen size and platform. OnAppearing
 * and OnSizeAllocated adjust the padding and content width after construction.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Forum.Models.AppConfig;
using LannoLix.Common;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;
using ImageHelper = LannoLix.Util.Helpers.ImageHelper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LannoLix.Common.Helpers;

namespace LannoLix.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Tablets get the widest margin. Other devices get a top margin of 14 on iOS and 10 on
        /// other platforms, and small screens get 8. Only the top margin varies, and the bottom
        /// margin is always zero.
        /// </summary>
        private Thickness SocialTextMargin = Device.Idiom == TargetIdiom.Tablet ? new Thickness(24, 16, 24, 0) : !LannoLixImpl.IsDeviceScreenSmall ? Device.RuntimePlatform == Device.iOS ? new Thickness(16, 14, 16, 0) : new Thickness(16, 10, 16, 0) : new Thickness(16, 8, 16, 0);

        /// <summary>
        /// Follows the same choice as the text margin, except that small screens also shrink the
        /// bottom padding from 16 to 8.
        /// </summary>
        private Thickness SocialButtonsLayoutPadding = Device.Idiom == TargetIdiom.Tablet ? new Thickness(16, 16, 16, 16) : !LannoLixImpl.IsDeviceScreenSmall ? Device.RuntimePlatform == Device.iOS ? new Thickness(16, 14, 16, 16) : new Thickness(16, 10, 16, 16) : new Thickness(16, 8, 16, 8);

        /// <summary>
        /// Holds the last allocated size, starting at zero, so OnSizeAllocated only re-lays out
        /// when the size really changes.
        /// </summary>
        double width;
        double height;

        public AboutPage(PageConfig pageInfo)
        {
            InitializeComponent();

            Title = pageInfo?.PageTitle;
            BackgroundColor = ColorHelper.ColorValidateHexColorAndAlpha(pageInfo?.PageBackgroundColor, AppConfigResources.ColorWindowBackground);
            ScrollContent.Padding = AppConfigResources.LayoutPadding;

            AboutContent.Spacing = AppConfigResources.StackLayoutSpacing;

            // When no logo is configured, the image is hidden. Otherwise it is downsampled in dip
            // units to its display width, so the decoded bitmap is no larger than the space it
            // fills.
            if (!string.IsNullOrWhiteSpace(pageInfo?.PageInfoLogo))
            {
                CompanyImage.Source = pageInfo?.PageInfoLogo;
                CompanyImage.WidthRequest = AppConfigResources.LogoLargeWidth;
                CompanyImage.DownsampleUseDipUnits = true;
                CompanyImage.DownsampleWidth = AppConfigResources.LogoLargeWidth;
            }
            else
            {
                CompanyImage.IsVisible = false;
            }

            CompanyText.Text = pageInfo?.PageInfoDescription ?? string.Empty;
            CompanyText.FontSize = AppConfigResources.MediumFontSize;
            // Uses the configured text color, or a theme foreground derived from the background,
            // and then passes it through the contrast check. The result also colors the social
            // text and is the default icon tint.
            Color validTextColor = ColorHelper.ValidateBackgroundColorContrast(ColorHelper.ColorValidateHexColorAndAlpha(pageInfo?.PageInfoTextColor, ColorHelper.GetThemeBasedForegroundColor(BackgroundColor)), BackgroundColor);
            CompanyText.TextColor = validTextColor;

            // A missing config, a missing localization, a null list or an empty list all make this
            // comparison false, which hides the whole social section.
            if (LannoLixImpl.CurrentAppConfig?.Localization?.SocialSites?.Count > 0)
            {
                SocialLayout.BackgroundColor = ColorHelper.GetThemeBasedForegroundColor(BackgroundColor).MultiplyAlpha(0.1);
                SocialButtonsLayout.Padding = SocialButtonsLayoutPadding;

                if (string.IsNullOrWhiteSpace(LannoLixImpl.CurrentAppConfig.Localization?.SocialInfoText))
                {
                    SocialText.IsVisible = false;
                }
                else
                {
                    SocialText.Text = LannoLixImpl.CurrentAppConfig.Localization?.SocialInfoText;
                    SocialText.TextColor = validTextColor;
                    SocialText.FontSize = AppConfigResources.SmallFontSize;
                    SocialText.Margin = SocialTextMargin;
                }

                foreach (var socialSite in LannoLixImpl.CurrentAppConfig.Localization?.SocialSites)
                {
                    // Sites without a URL are skipped entirely, so they add no icon.
                    if (!string.IsNullOrWhiteSpace(socialSite.Url))
                    {
                        var cachedImage = new CachedImage()
                        {
                            HeightRequest = AppConfigResources.IconSize,
                            WidthRequest = AppConfigResources.IconSize,
                            DownsampleUseDipUnits = true,
                            DownsampleWidth = AppConfigResources.IconSize
                        };

                        // A site's own icon takes priority; otherwise an icon is looked up from
                        // the site type.
                        var imageSource = !string.IsNullOrWhiteSpace(socialSite.Icon) ? socialSite.Icon : socialSite.SocialSiteType.GetSocialIconByType();

                        try
                        {
                            // Only embedded icons are tinted. The tint is the site's IconColor, or
                            // the text color when none is set, checked for contrast. An exception
                            // here is swallowed, so the icon is still added without a tint.
                            if (ImageHelper.IsEmbeddedIconSource(imageSource))
                            {
                                Color validIconColor = ColorHelper.ValidateBackgroundColorContrast(ColorHelper.ColorValidateHexColorAndAlpha(socialSite?.IconColor, validTextColor), BackgroundColor);
                                cachedImage.Transformations = new List<ITransformation>
                                {
                                    new TintTransformation
                                    {
                                        HexColor = validIconColor.GetHexColorString(),
                                        EnableSolidColor = true
                                    }
                                };
                            }
                        }
                        catch {}

                        // Strings with the resource assembly prefix load from embedded resources,
                        // and any other string is assigned directly as the source.
                        if (imageSource.StartsWith(EmbeddedResources.RESOURCE_ASSEMBLY))
                            cachedImage.Source = ImageSource.FromResource(imageSource);
                        else
                            cachedImage.Source = imageSource;

                        AddTapGesture(cachedImage, socialSite.Url, socialSite.Title, socialSite.OpenByDeviceSystem);

                        SocialButtons.Children.Add(cachedImage);
                    }
                }
            }
            else
            {
                SocialLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Each call captures its own url and title in the command. If openInBrowser is true, the
        /// URL goes to the device browser; otherwise a WebSitePage is pushed through NavigateTo.
        /// </summary>
        private void AddTapGesture(View view, string url, string title, bool openInBrowser)
        {
            view.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    if (openInBrowser)
                        LannoLixImpl.OpenUrlInBrowser(url);
                    else
                        await NavigateTo(new WebSitePage(url, title));
                })
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (LannoLixImpl.PagesHasiOSSafeAreaOffset)
            {
                // Adds 8 to the bottom padding for the safe area. Because the value is computed
                // from the field each time, repeated appearances do not accumulate padding.
                SocialButtonsLayout.Padding = new Thickness(SocialButtonsLayoutPadding.Left, SocialButtonsLayoutPadding.Top, SocialButtonsLayoutPadding.Right, SocialButtonsLayoutPadding.Bottom + 8);
            }
        }

        private async Task NavigateTo(Page page)
        {
            await LannoLixImpl.NavigateToPageAsync(this, page);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Skips work when the size is unchanged. For example, a portrait size of 400×800 sets
            // the content width to 400, while a landscape size of 800×400 sets it to 800 / 1.5 ≈
            // 533.3. A square size takes the landscape branch.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                if (height > width)
                {
                    AboutContent.WidthRequest = width;
                }
                else
                {
                    AboutContent.WidthRequest = width / 1.5;
                }
            }
        }
    }
}
