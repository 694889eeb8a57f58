/*
 * Turns an intro configuration of unknown type into an OnboardingViewModel for the onboarding
 * plugin. The public converter derives one shared palette from the page color and the app's color
 * resources. It then fills the view model and builds one OnboardingItem per intro item. Each item
 * passes through UpdateOnboardingTask, which turns a permission name into a platform permission
 * value. GetColorFromString and GetAnimation accept loosely typed values and return a supplied
 * default instead of throwing, so malformed config still produces a view model.
 */
using System;
using System.Collections.Generic;
using Forum.Admin.Models;
using LannoLix.Common;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;
using Plugin.Onboarding;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
    /// <summary>
    /// Converter for LannoLix-Adminpanel intro/onboarding configuration
    /// </summary>
    public static class OnboardingConfigHelper
    {
        /// <summary>
        /// Returns null when intro is not an AppIntro, so callers must handle a missing
        /// configuration.
        /// </summary>
        public static OnboardingViewModel GetOnboardingConfigFromIntroConfig(object intro)
        {
            OnboardingViewModel introOnboarding = null;

            if (intro is AppIntro) {
                AppIntro app_intro = intro as AppIntro;

                // A missing or unparsable page color falls back to the window background color.
                Color primaryPageColor = GetColorFromString(
                                             app_intro.PageColor,
                                             AppConfigResources.ColorWindowBackground
                                         );
                
                // If the page color is mostly transparent (alpha below 0.5), the image backdrop
                // uses the primary color instead. Either way, alpha is scaled to 70%, so an opaque
                // color ends at alpha 0.7.
                Color primaryImageColor = primaryPageColor.A < 0.5 ? // look out for images with transparency
                                              AppConfigResources.ColorPrimary.MultiplyAlpha(0.7) :
                                              primaryPageColor.MultiplyAlpha(0.7);

                Color primaryAccentColor = AppConfigResources.ColorAccent;

                // Black text is checked for contrast against the accent color with a 0.69
                // threshold, and the result is set to 90% alpha. The same color serves all three
                // buttons and, at half alpha, the unselected indicator.
                Color defaultTextColor = ColorHelper.ValidateBackgroundColorContrast(Color.Black, primaryAccentColor, 0.69).MultiplyAlpha(0.9);
                
                // Blank or whitespace button labels fall back to localized resource strings. A
                // missing image or logo leaves a null URL.
                introOnboarding = new OnboardingViewModel {
                    AnimationFadeDelay = app_intro.AnimationFadeDelay,
                    AnimationTranslateDelay = app_intro.AnimationTranslateDelay,
                    AnimationScaleDelay = app_intro.AnimationScaleDelay,
                    AnimeScaleTo = GetAnimation(app_intro.AnimeScaleTo, Easing.CubicIn),
                    AnimeTranslateTo = GetAnimation(app_intro.AnimeTranslateTo, Easing.SpringIn),
                    DoneButtonText = !string.IsNullOrWhiteSpace(app_intro.DoneButton) ? app_intro.DoneButton :
                    TextRes.Label_Action_Item_Done,
                    NextButtonText = !string.IsNullOrWhiteSpace(app_intro.NextButton) ? app_intro.NextButton :
                    TextRes.Label_Action_Item_Next,
                    SkipButtonText = !string.IsNullOrWhiteSpace(app_intro.SkipButton) ? app_intro.SkipButton :
                    TextRes.Label_Action_Item_Skip,
                    DoneButtonTextColor = defaultTextColor,
                    NextButtonTextColor = defaultTextColor,
                    SkipButtonTextColor = defaultTextColor,
                    DoneButtonColor = primaryAccentColor.MultiplyAlpha(0.5),
                    NextButtonColor = primaryAccentColor.MultiplyAlpha(0.5),
                    SkipButtonColor = primaryAccentColor.MultiplyAlpha(0.5),
                    Image = app_intro.Image?.Url,
                    Logo = app_intro.Logo?.Url,
                    PageColor = primaryPageColor,
                    ImageColor = primaryImageColor,
                    SelectedIndicatorColor = primaryAccentColor.MultiplyAlpha(0.9),
                    UnselectedIndicatorColor = defaultTextColor.MultiplyAlpha(0.5)
                };

                // When IntroItems is null, Pages is left unset rather than set to an empty list.
                if (app_intro.IntroItems != null) {
                    var onboardingPages = new List<OnboardingItem>();
                    
                    foreach (var p in app_intro.IntroItems) {
                        // Title and description colors default to black and are checked for
                        // contrast against the image backdrop color, not the page color. A missing
                        // IsPermissionRequired counts as false.
                        var page = new OnboardingItem {
                            Title = p.Title,
                            Subtitle = p.Subtitle,
                            Description = p.Description,
                            TitleTextColor = ColorHelper.ValidateBackgroundColorContrast(GetColorFromString(p.TitleTextColor, Color.Black), primaryImageColor, 0.69),
                            DescriptionTextColor = ColorHelper.ValidateBackgroundColorContrast(GetColorFromString(p.TextColor, Color.Black), primaryImageColor, 0.69),
                            Image = p.Image?.Url,
                            IsTaskRequired = p.IsPermissionRequired.GetValueOrDefault(),
                            OnboardingTask = p.Permission,
                            TaskDialogText = p.PermissionText
                        };
                        // The permission field arrives as a raw config value. It must be
                        // normalized here before the page is stored.
                        page = UpdateOnboardingTask(page);
                        
                        onboardingPages.Add(page);
                    }
                    introOnboarding.Pages = onboardingPages;
                }
            }

            return introOnboarding;
        }

        /// <summary>
        /// Changes the page in place and also returns it. A null task clears the requirement and
        /// the dialog text, so a page cannot require a task that does not exist.
        /// </summary>
        static OnboardingItem UpdateOnboardingTask(
            OnboardingItem page
        )
        {
            if (page.OnboardingTask == null) {
                page.IsTaskRequired = false;
                page.TaskDialogText = string.Empty;
                return page;
            }

            // A non-null task that is not a string (for example, a value that is already a
            // Permission) is left untouched.
            string task = page.OnboardingTask as string;

            if (task != null) {
                switch (task) {
                    // All three location names collapse to one permission per platform:
                    // LocationAlways on iOS and Location elsewhere. A default settings message is
                    // supplied only when the config gave no dialog text.
                    case "Location":
                    case "LocationAlways":
                    case "LocationWhenInUse":
                    
                        if (Device.RuntimePlatform.Equals("iOS")) {
                            page.OnboardingTask = Permission.LocationAlways;
                            if (string.IsNullOrWhiteSpace(page.TaskDialogText))
                                page.TaskDialogText = TextRes.iOS_Dialog_check_location_settings_MESSAGE;
                        } else {
                            page.OnboardingTask = Permission.Location;
                            if (string.IsNullOrWhiteSpace(page.TaskDialogText))
                                page.TaskDialogText = TextRes.Android_Dialog_check_location_settings_MESSAGE;
                        }
                        break;

                    case "Camera":
                        page.OnboardingTask = Permission.Camera;
                        break;
                        
                    case "Sensors":
                        page.OnboardingTask = Permission.Sensors;
                        break;

                    case "Storage":
                        page.OnboardingTask = Permission.Storage;
                        break;

                    case "Speech":
                        page.OnboardingTask = Permission.Speech;
                        break;

                    case "Notification":
                        page.OnboardingTask = Constants.NotificationPermission;
                        // Notification pages always have their dialog text cleared, even when the
                        // config supplied one.
                        page.TaskDialogText = "";
                        break;

                    // Unrecognized names stay as the original string. Matching is case-sensitive,
                    // so "camera" ends up here.
                    default:
                        page.OnboardingTask = task;
                        break;
                }
            }

            return page;
        }

        /// <summary>
        /// Strings starting with "#" go to the hex parser. Other strings go through the Forms color
        /// converter, for names such as "Red". A uint is read as a packed color. Any other type, or
        /// any parse exception, yields defaultColor.
        /// </summary>
        static Color GetColorFromString(
            object colorString,
            Color defaultColor
        )
        {
            if (colorString == null) {
                return defaultColor;
            }

            try {
                string stringValue = colorString as string;
                if (stringValue != null) {
                    if (stringValue.StartsWith("#")) {
                        return Color.FromHex((string)colorString);
                    }
                    return (Color)new ColorTypeConverter().ConvertFromInvariantString(stringValue);
                }
                if (colorString is uint) {
                    return Color.FromUint((uint)colorString);
                }
            }
            catch (Exception) {}

            return defaultColor;
        }

        /// <summary>
        /// Maps an exact, case-sensitive easing name to the Forms easing. An Easing instance passes
        /// through unchanged. Unknown names, other types and null all give defaultAnime.
        /// </summary>
        static Easing GetAnimation(
            object anime,
            Easing defaultAnime
        )
        {
            var strAnime = anime as string;
            if (strAnime != null) {
                switch (strAnime) {
                    case "BounceIn": return Easing.BounceIn;
                    case "BounceOut": return Easing.BounceOut;
                    case "CubicIn": return Easing.CubicIn;
                    case "CubicInOut": return Easing.CubicInOut;
                    case "CubicOut": return Easing.CubicOut;
                    case "Linear": return Easing.Linear;
                    case "SinIn": return Easing.SinIn;
                    case "SinInOut": return Easing.SinInOut;
                    case "SinOut": return Easing.SinOut;
                    case "SpringIn": return Easing.SpringIn;
                    case "SpringOut": return Easing.SpringOut;
                    default: return defaultAnime;
                }
            }

            var easAnime = anime as Easing;
            if (easAnime != null) {
                return easAnime;
            }

            return defaultAnime;
        }
    }
}
