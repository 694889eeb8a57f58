/*
 * Supplies the app's theme colors and device-dependent layout sizes as static members for the UI.
 * The color hex strings are read from the current app config on every access, falling back to the
 * root configuration, and the Color properties parse those strings. The theme flag and the sizes
 * are plain static fields computed once from the device idiom, the small-screen flag and the
 * runtime platform. Most sizes pick a tablet value first, then a small-screen value, then a normal
 * phone value, often splitting again by iOS versus other platforms. The fields are public and not
 * readonly, so other code can overwrite them after initialization.
 */
using System;
using System.Runtime.CompilerServices;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Common.Resources
{
    /// <summary>
    /// Static class, so every field initializer below runs once, on first access to any member. The
    /// idiom, small-screen and platform choices are fixed for the life of the process.
    /// LannoLixImpl.IsDeviceScreenSmall and the app config must already be set before this class is
    /// first touched.
    /// </summary>
    public static class AppConfigResources
    {
        #region Colors

        /// <summary>
        /// True only when the current config has a non-blank AppTheme containing "dark" in any
        /// case, so "Dark" or "darkblue" both count; with no current config the &amp;&amp;
        /// short-circuits to false. The root configuration is not consulted here, unlike for the
        /// colors.
        /// </summary>
        public static bool IsDarkTheme = !string.IsNullOrWhiteSpace(LannoLixImpl.CurrentAppConfig?.AppTheme) &&
                                         LannoLixImpl.CurrentAppConfig?.AppTheme.IndexOf("dark", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// These are expression-bodied properties, so each read re-runs the config lookup and
        /// Color.FromHex; a config change after startup shows up here, unlike in the fields below.
        /// </summary>
        public static Color ColorAccent => Color.FromHex(ColorAccentHex);
        public static Color ColorPrimary => Color.FromHex(ColorPrimaryHex);
        public static Color ColorPrimaryDark => Color.FromHex(ColorPrimaryDarkHex);
        public static Color ColorWindowBackground => Color.FromHex(ColorWindowBackgroundHex);
        public static Color ColorNavigationBarTitle => Color.FromHex(ColorNavigationBarTitleHex);
        /// <summary>
        /// Fixed color that ignores both configurations.
        /// </summary>
        public static Color ColorListSectionColor => Color.WhiteSmoke;

        /// <summary>
        /// The ?? falls back to the root configuration only when the current value is null; an
        /// empty string from the current config is passed on as is. When both are null, null still
        /// reaches the extension method together with the fallback color and 0.7.
        /// </summary>
        public static string ColorAccentHex =>
            (LannoLixImpl.CurrentAppConfig?.ColorAccent ?? LannoLixImpl.RootConfiguration?.ColorAccent)
            .HexValidateHexColorAndAlpha(Color.Black, 0.7);

        public static string ColorPrimaryHex =>
            (LannoLixImpl.CurrentAppConfig?.ColorPrimary ?? LannoLixImpl.RootConfiguration?.ColorPrimary)
            .HexValidateHexColorAndAlpha(Color.Gray, 0.7);

        public static string ColorPrimaryDarkHex =>
            (LannoLixImpl.CurrentAppConfig?.ColorPrimaryDark ?? LannoLixImpl.RootConfiguration?.ColorPrimaryDark)
            .HexValidateHexColorAndAlpha(Color.DarkGray, 0.7);

        public static string ColorWindowBackgroundHex =>
            (LannoLixImpl.CurrentAppConfig?.ColorPageBackground ??
             LannoLixImpl.RootConfiguration?.ColorPageBackground)
            .HexValidateHexColorAndAlpha(Color.WhiteSmoke, 0.7);

        public static string ColorNavigationBarTitleHex =>
            (LannoLixImpl.CurrentAppConfig?.ColorNavigationBarTitle ??
             LannoLixImpl.RootConfiguration?.ColorNavigationBarTitle)
            .HexValidateHexColorAndAlpha(Color.White, 0.7);

        #endregion

        #region Values

        /// <summary>
        /// A tablet gets the tablet value even if it is flagged as small-screen, because the idiom
        /// is tested first; for example a small-screen phone gets 52 and a normal phone 64.
        /// </summary>
        public static int InfoIconSize = Device.Idiom == TargetIdiom.Tablet
            ? 78
            : LannoLixImpl.IsDeviceScreenSmall
                ? 52
                : 64;

        /// <summary>
        /// The iOS split applies only to normal-size phones; small-screen phones get 10/8 padding
        /// on every platform.
        /// </summary>
        public static Thickness InfoStackPadding = Device.Idiom == TargetIdiom.Tablet
            ? new Thickness(48, 16, 48, 16)
            : LannoLixImpl.IsDeviceScreenSmall
                ? new Thickness(10, 8, 10, 8)
                : Device.RuntimePlatform == Device.iOS
                    ? new Thickness(36, 8, 36, 8)
                    : new Thickness(16, 8, 16, 8);

        /// <summary>
        /// Traced for a normal-size Android phone: not tablet, not small, not iOS, so 24. The
        /// medium and small sizes below follow the same three-tier, two-platform pattern.
        /// </summary>
        public static int LargeFontSize = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS ? 32 : 31
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 21 : 20
                : Device.RuntimePlatform == Device.iOS ? 26 : 24;

        public static int MediumFontSize = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS ? 23 : 22
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 16 : 15
                : Device.RuntimePlatform == Device.iOS ? 19 : 18;

        public static int SmallFontSize = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS ? 19 : 18
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 13 : 12
                : Device.RuntimePlatform == Device.iOS ? 15 : 14;

        public static int ContentImageListRowHeight = Device.Idiom == TargetIdiom.Tablet
            ? 300
            : LannoLixImpl.IsDeviceScreenSmall
                ? 200
                : 230;

        public static int ListRowHeight = Device.Idiom == TargetIdiom.Tablet
            ? 50
            : LannoLixImpl.IsDeviceScreenSmall
                ? 30
                : 40;

        /// <summary>
        /// The idiom is not checked here, so a small-screen tablet also gets 2.5 on iOS; every
        /// other device gets 3.
        /// </summary>
        public static double ContentListHeaderHeightRatioPortrait = LannoLixImpl.IsDeviceScreenSmall
            ? Device.RuntimePlatform == Device.iOS ? 2.5 : 3
            : 3;

        public static double StackLayoutSpacing = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS ? 20 : 16
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 10 : 8
                : Device.RuntimePlatform == Device.iOS ? 16 : 12;

        /// <summary>
        /// Each number converts implicitly to a uniform Thickness, so a tablet gets 24 on all four
        /// sides.
        /// </summary>
        public static Thickness LayoutPadding =
            Device.Idiom == TargetIdiom.Tablet ? 24 : LannoLixImpl.IsDeviceScreenSmall ? 16 : 20;

        public static int IconSize = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS ? 54 : 50
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 40 : 36
                : Device.RuntimePlatform == Device.iOS ? 44 : 40;

        public static int SmallIconSize = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS ? 42 : 39
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 28 : 24
                : Device.RuntimePlatform == Device.iOS ? 32 : 28;

        public static int SectionIconSize = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS ? 28 : 35
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 24 : 20
                : Device.RuntimePlatform == Device.iOS ? 28 : 24;

        /// <summary>
        /// Small-screen phones get 280 whatever the platform; only tablets and normal phones differ
        /// between iOS and other platforms.
        /// </summary>
        public static int LogoLargeWidth = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS ? 480 : 440
            : LannoLixImpl.IsDeviceScreenSmall
                ? 280
                : Device.RuntimePlatform == Device.iOS ? 370 : 320;

        public static int IconButtonLabelSize = Device.Idiom == TargetIdiom.Tablet
            ? 17
            : LannoLixImpl.IsDeviceScreenSmall
                ? 11
                : 13;

        public static int ButtonLabelSize = Device.Idiom == TargetIdiom.Tablet
            ? 18
            : LannoLixImpl.IsDeviceScreenSmall
                ? 14
                : 16;

        public static int FabSize = Device.Idiom == TargetIdiom.Tablet
            ? 82
            : LannoLixImpl.IsDeviceScreenSmall
                ? 56
                : 64;

        public static int FabIconSize = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS ? 56 : 52
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 40 : 36
                : Device.RuntimePlatform == Device.iOS ? 46 : 42;

        /// <summary>
        /// The bottom value differs most between platforms, for example 22 on an iOS normal phone
        /// against 15 on other platforms, while the top stays 8 everywhere.
        /// </summary>
        public static Thickness FabMargin = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS
                ? new Thickness(40, 8, 40, 22)
                : new Thickness(36, 8, 36, 23)
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS
                    ? new Thickness(22, 8, 22, 11)
                    : new Thickness(20, 8, 20, 14)
                : Device.RuntimePlatform == Device.iOS
                    ? new Thickness(24, 8, 24, 22)
                    : new Thickness(24, 8, 24, 15);

        /// <summary>
        /// The negative top equals the side margin in size, pulling the label up toward the element
        /// above it: -8 on tablets, -4 on small screens, -6 otherwise.
        /// </summary>
        public static Thickness FabLabelMargin = Device.Idiom == TargetIdiom.Tablet
            ? new Thickness(8, -8, 8, 8)
            : LannoLixImpl.IsDeviceScreenSmall
                ? new Thickness(4, -4, 4, 4)
                : new Thickness(6, -6, 6, 6);

        public static int FabLabelSize = Device.Idiom == TargetIdiom.Tablet
            ? 16
            : LannoLixImpl.IsDeviceScreenSmall
                ? 10
                : 12;

        /// <summary>
        /// The small-screen flag is not consulted; non-tablet iOS gets only 8 at the bottom, and
        /// other non-tablet platforms get no padding at all.
        /// </summary>
        public static Thickness PageActionBarPadding = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS
                ? new Thickness(8, 0, 8, 16)
                : new Thickness(8, 0, 8, 0)
            : Device.RuntimePlatform == Device.iOS
                ? new Thickness(0, 0, 0, 8)
                : new Thickness(0, 0, 0, 0);

        public static Thickness ContentActionBarPadding = Device.Idiom == TargetIdiom.Tablet
            ? new Thickness(8, 0, 8, 4)
            : LannoLixImpl.IsDeviceScreenSmall
                ? new Thickness(0)
                : new Thickness(0, 0, 0, 4);

        /// <summary>
        /// Differs from ContentActionBarPadding only by a larger bottom inset, except on
        /// small-screen iOS, where both are zero.
        /// </summary>
        public static Thickness ContentActionBarPaddingFullScreen = Device.Idiom == TargetIdiom.Tablet
            ? new Thickness(8, 0, 8, 8)
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? new Thickness(0) : new Thickness(0, 0, 0, 8)
                : new Thickness(0, 0, 0, 8);

        /// <summary>
        /// The only layout ratio that does not vary with device or platform.
        /// </summary>
        public static double VPLayoutAspectRatio = 1.78;

        /// <summary>
        /// Both phone branches give 1 on any platform, so only tablets vary: 1.6 on iOS, 1.3
        /// elsewhere.
        /// </summary>
        public static double VPLayoutPortraitSizeRatio = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform.Equals(Device.iOS) ? 1.6 : 1.3
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 1 : 1
                : Device.RuntimePlatform.Equals(Device.iOS) ? 1 : 1;

        /// <summary>
        /// Normal iOS phones get 1.5 and small-screen iOS phones 1.8; tablets and phones on other
        /// platforms all get 2.
        /// </summary>
        public static double VPLayoutLandscapeSizeRatio = Device.Idiom == TargetIdiom.Tablet
            ? 2
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? 1.8 : 2
                : Device.RuntimePlatform.Equals(Device.iOS)
                    ? 1.5
                    : 2;

        /// <summary>
        /// The cast turns 20 into a uniform Thickness, the same as new Thickness(20) in form.
        /// </summary>
        public static Thickness ContentThumbnailMargins = Device.Idiom == TargetIdiom.Tablet
            ? (Thickness) 20
            : LannoLixImpl.IsDeviceScreenSmall
                ? new Thickness(12)
                : new Thickness(16);

        /// <summary>
        /// Small-screen and normal Android phones use a smaller bottom than top (8 against 12),
        /// while iOS keeps top and bottom equal.
        /// </summary>
        public static Thickness ContentFrameMargins = Device.Idiom == TargetIdiom.Tablet
            ? new Thickness(16)
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS
                    ? new Thickness(16, 10, 16, 10)
                    : new Thickness(12, 12, 12, 8)
                : Device.RuntimePlatform == Device.iOS
                    ? new Thickness(16)
                    : new Thickness(16, 12, 16, 8);

        public static Thickness ContentTitleBoxMargins = Device.Idiom == TargetIdiom.Tablet
            ? new Thickness(8, 4, 8, 4)
            : LannoLixImpl.IsDeviceScreenSmall
                ? new Thickness(0, 2, 0, 2)
                : Device.RuntimePlatform == Device.iOS ? new Thickness(0, 6, 0, 6) : new Thickness(0, 2, 0, 2);

        public static Thickness ContentDescriptionMargins = Device.Idiom == TargetIdiom.Tablet
            ? new Thickness(8)
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS ? new Thickness(0) : new Thickness(2)
                : new Thickness(4);

        /// <summary>
        /// Negative top values pull the title upward into the space above it; the right and left
        /// values always match, and the bottom is always 0.
        /// </summary>
        public static Thickness ContentTitleMargins = Device.Idiom == TargetIdiom.Tablet
            ? Device.RuntimePlatform == Device.iOS
                ? new Thickness(14, -2, 14, 0)
                : new Thickness(12, -4, 12, 0)
            : LannoLixImpl.IsDeviceScreenSmall
                ? Device.RuntimePlatform == Device.iOS
                    ? new Thickness(6, -2, 6, 0)
                    : new Thickness(6, -4, 6, 0)
                : Device.RuntimePlatform == Device.iOS
                    ? new Thickness(12, -2, 12, 0)
                    : new Thickness(8, -4, 8, 0);

        /// <summary>
        /// This and the two line limits below are constants with no device or platform dependence.
        /// </summary>
        public static int MaxTextLengthInfoDescription = 200;

        public static int ContentDescriptionTextMaxLines = 3;

        /// <summary>
        /// Full-screen mode allows 8 description lines against 3 in the normal layout.
        /// </summary>
        public static int ContentDescriptionTextMaxLinesFullscreen = 8;

        /// <summary>
        /// Follows the same tablet, small-screen, phone order with no platform split: 56, 40 or 48.
        /// </summary>
        public static int ContentIconSize = Device.Idiom == TargetIdiom.Tablet
            ? 56
            : LannoLixImpl.IsDeviceScreenSmall
                ? 40
                : 48;

        #endregion
    }
}
