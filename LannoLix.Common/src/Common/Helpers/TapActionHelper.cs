/*
 * Factory methods that build preconfigured TapAction buttons for page chrome, guide navigation,
 * sharing and map controls. Each call returns a new instance with a distinct string key as its
 * third constructor argument, so callers can set more properties without affecting other buttons.
 * Position is given by gravity plus translation. End gravity pairs with negative offsets and Start
 * gravity with positive ones, which pulls each button inward from its corner.
 */
using LannoLix.Common;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
    public static class TapActionHelper
    {
        /// <summary>
        /// Has no label and uses the accent color. It is offset 8 units inward from the
        /// bottom-right corner.
        /// </summary>
        public static TapAction CreateToggleActionBarButton()
        {
            return new TapAction("", EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_MORE, null), "Toggle_Page_Actionbar") {
                   IconMargin = 6, // px dp
                   Color = AppConfigResources.ColorAccent,
                   Opacity = 1.0,
                   TranslationX = -8, // px dp
                   TranslationY = -8, // px dp
                   GravityHorizontal = LayoutOptions.End,
                   GravityVertical = LayoutOptions.End
               };
        }

        /// <summary>
        /// Defaults to a transparent, shadowless button in the top-left corner, offset 8 units
        /// inward. Passing animate=false turns off its RIGHT entry animation.
        /// </summary>
        public static TapAction CreateCloseGuideActionButton(
            double opacity = 1.0,
            Color? color = null,
            bool animate = true)
        {
            return new TapAction(TextRes.Label_Action_Exit, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_CLOSE, null),
                                 "TapActionCloseGuidePage") {
                       IconMargin = 2,
                       Color = color ?? Color.Transparent,
                       HasShadow = false,
                       Animate = animate,
                       AnimationType = AnimationType.RIGHT,
                       Opacity = opacity,
                       TranslationX = 8, // px dp
                       TranslationY = 8, // px dp
                       GravityHorizontal = LayoutOptions.Start,
                       GravityVertical = LayoutOptions.Start
                   };
        }

        /// <summary>
        /// When not floating, the button only takes a star grid width and keeps default color,
        /// animation and placement. Floating places it bottom-right, 128 units up. It mirrors the
        /// previous-page button, which sits bottom-left.
        /// </summary>
        public static TapAction CreateNavNextPageActionButton(bool floating = false, double opacity = 1.0)
        {
            var action = new TapAction(TextRes.Label_Action_Item_Next, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEXT_PAGE, null),
                                       "TapActionNavNextPage") {
                Opacity = opacity,
                IconMargin = 0,
                GridLength = GridLength.Star
            };

            if (floating) {
                action.Color = AppConfigResources.ColorAccent;
                action.Animate = true;
                action.TranslationX = -8; // px dp
                action.TranslationY = -128; // px dp
                action.GravityHorizontal = LayoutOptions.End;
                action.GravityVertical = LayoutOptions.End;
            }

            return action;
        }

        /// <summary>
        /// Mirrors the next-page factory. The floating version sits bottom-left, 8 units in and 128
        /// up, so the two floating buttons do not overlap.
        /// </summary>
        public static TapAction CreateNavPrevPageActionButton(bool floating = false, double opacity = 1.0)
        {
            var action = new TapAction(TextRes.Label_Action_Item_Back, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PREVIOUS_PAGE, null),
                                       "TapActionNavPrevPage") {
                Opacity = opacity,
                IconMargin = 0,
                GridLength = GridLength.Star
            };

            if (floating) {
                action.Color = AppConfigResources.ColorAccent;
                action.Animate = true;
                action.TranslationX = 8; // px dp
                action.TranslationY = -128; // px dp
                action.GravityHorizontal = LayoutOptions.Start;
                action.GravityVertical = LayoutOptions.End;
            }

            return action;
        }

        /// <summary>
        /// Uses a per-platform icon constant instead of an embedded image, with iOS getting its own
        /// icon. It also passes a star width and a true flag straight to the constructor.
        /// </summary>
        public static TapAction CreateShareActionButton(double opacity = 1.0, Color? color = null)
        {
            return new TapAction(TextRes.Label_Action_Item_Share, (Device.RuntimePlatform == Device.iOS ? Constants.ICON_SHARE_IOS : Constants.ICON_SHARE_ANDROID_DARK),
                                 "TapActionShareContent", Xamarin.Forms.GridLength.Star, true) {
                Opacity = opacity,
                Color = color ?? Color.Transparent,
                IconMargin = 6,
                Animate = true
            };
        }

        /// <summary>
        /// Has no label. Its icon margin of 4 differs from the share button's 6, and it enters with
        /// a left fade-in animation.
        /// </summary>
        public static TapAction CreateGoToMapActionButton(double opacity = 1.0, Color? color = null)
        {
            return new TapAction("", EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_MAP, null),
                                 "TapActionNavGoToMapPage") {
                Opacity = opacity,
                Color = color ?? Color.Transparent,
                IconMargin = 4,
                Animate = true,
                AnimationType = AnimationType.LEFT_FADEIN
            };
        }

        /// <summary>
        /// The label is null rather than empty. The button starts with the "follow user on" icon
        /// and is shifted 16 units up, with no animation set.
        /// </summary>
        public static TapAction CreateMapFollowUserActionButton(double opacity = 1.0, Color? color = null)
        {
            return new TapAction(null, EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_MAP_FOLLOW_USER_ON, null),
                                 "TapActionToggleMapFollowUser", Xamarin.Forms.GridLength.Star, true) {
                Opacity = opacity,
                Color = color ?? Color.Transparent,
                IconMargin = 8,
                TranslationY = -16
            };
        }
    }
}
