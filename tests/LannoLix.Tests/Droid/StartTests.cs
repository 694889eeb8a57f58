/*
 * Starts the app through its real application and main activity in a fresh data folder. It then
 * checks the activity theme, the running geofence service, the Forms application type and that a
 * first page is shown.
 */
using System;
using System.IO;
using Android.Content;
using AndroidHost;
using LannoLix.Common.Droid.Helpers;
using Xunit;

namespace LannoLix.Tests.Droid
{
    [Collection("MainLoop")]
    public class StartTests
    {
        [Fact]
        public void MainApplicationAndMainActivityStartTheAppAndShowItsFirstPage()
        {
            // A new folder for each run keeps settings stored by earlier runs from affecting this
            // start.
            StandIn.DeviceState.DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-droid-" + Guid.NewGuid().ToString("N"));

            var host = Host.Start(background: false);
            host.Settle();

            Assert.Equal("AppTheme_Common_No_Actionbar", host.Activity.Resources.GetResourceEntryName(host.Activity.ThemeResId));
            Assert.Contains(Context.RunningServices, service => service is GeofenceService);
            Assert.IsType<LannoLix.Portable.App>(Xamarin.Forms.Application.Current);
            Assert.StartsWith("== page ", Screen.Show(host));
        }
    }
}
