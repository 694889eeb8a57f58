/*
 * Shows the status dialog LannoLixImpl opens for a failed request and checks the result it hands
 * back. Each test starts DisplayStatusDialogAsync on the main loop and keeps its task. Shown
 * drives the loop until a popup is on top and has finished appearing, and Tap clicks a button by
 * its text. MainLoop.Wait then yields the dialog's result, whose Retry tells which button closed
 * it.
 */
using System.Linq;
using LannoLix.Common;
using LannoLix.Common.Data;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LannoLix.Tests.Common
{
    /// <summary>The dialog a failed request shows: a lost connection can be tried again.</summary>
    [Collection("MainLoop")]
    public class StatusDialogTests
    {
        public StatusDialogTests()
        {
            Forms.Init(null, null);
        }

        static Page Shown()
        {
            // In the popup stub IsAnimating stays true until the appearing animation has finished.
            // Waiting for it to turn false keeps the test from tapping a dialog that is still
            // animating.
            Assert.True(MainLoop.RunUntil(() => PopupNavigation.Instance.PopupStack.Any() && !PopupNavigation.Instance.PopupStack.Last().IsAnimating));
            return PopupNavigation.Instance.PopupStack.Last();
        }

        static void Tap(Page page, string text) =>
            MainLoop.Invoke(() => page.Descendants().OfType<Button>().First(b => b.Text == text).SendClicked());

        [Fact]
        public void NoConnectionOffersTryAgain()
        {
            var result = MainLoop.Invoke(() => LannoLixImpl.DisplayStatusDialogAsync(new ForumWebApiResponse { AppStatus = LannoLixStatus.NoConnection }));
            var page = Shown();
            Assert.Contains(page.Descendants().OfType<Label>(), l => l.Text == "@no internet?");

            Tap(page, "Try Again");

            Assert.True(MainLoop.Wait(result).Retry);
        }

        [Fact]
        public void ContentErrorOnlyTellsIt()
        {
            var result = MainLoop.Invoke(() => LannoLixImpl.DisplayStatusDialogAsync(new ForumWebApiResponse { AppStatus = LannoLixStatus.WebContentError }));
            var page = Shown();
            // Only visible buttons count here, so the dialog may still hold a hidden Try Again
            // button.
            Assert.DoesNotContain(page.Descendants().OfType<Button>(), b => b.IsVisible && b.Text == "Try Again");

            Tap(page, "Ok");

            // Ok closes the dialog without asking for a retry.
            Assert.False(MainLoop.Wait(result).Retry);
        }
    }
}
