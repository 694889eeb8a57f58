/*
 * Declares platform hooks that shared code calls. Status bar, navigation bar, screen-on and UI
 * mode each get paired show/hide or enable/reset calls. Other members query orientation, power
 * saving, Bluetooth and GPS, or request settings pages. The iOS notification check reports its
 * answer through a callback rather than a return value.
 */
using System;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
    public interface IAppDependencyService
    {
        void HideStatusBar();

        void ShowStatusBar();

        void HideNavigationBar();

        void ShowNavigationBar();

        void KeepScreenOn();

        void ResetKeepScreenOn();

        DeviceOrientations GetOrientation();

        bool IsPowerSaveModeEnabled();

        bool RequestIgnoreBatteryOptimalization();

        void iOSCheckNotificationPermission(Action<bool> callback);

        bool RequestLocationSettingsPage();

        bool CanRequestLocationSettingsPage();

        bool RequestBluetoothSettingsPage();

        bool IsBluetoothEnabled(bool turnOn);

        bool IsGPSLocationEnabled(bool turnOn);

        void SetNavigationBarColor(Color color);

        DeviceScreenInfo ScreenInfo { get; }

        string PackageName { get; }

        void EnableWebViewDebugging();

        void EnableUIDarkMode();

        void EnableUILightMode();
    }
}
