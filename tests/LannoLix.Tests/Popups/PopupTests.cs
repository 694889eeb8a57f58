/*
 * Tests open the dialog, list, snackbar, crouton and loading popups on the headless Forms
 * platform. Every UI call is marshalled onto the main loop with MainLoop.Invoke, and tests block
 * on the returned task with MainLoop.Wait. A typical test shows a popup and waits for its entry
 * animation to end. It then sends a tap or row selection, checks the awaited result and polls
 * until the page leaves PopupNavigation's stack. The "MainLoop" collection keeps xUnit from
 * running these tests in parallel with others on the same loop.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Popups.Models;
using Popups.Pages;
using Popups.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LannoLix.Tests.Popups
{
    /// <summary>The popups through their own code on the headless Forms platform.</summary>
    [Collection("MainLoop")]
    public class PopupTests
    {
        /// <summary>
        /// PopupNavigation.Instance is one shared stack, so pages a failed test left open are
        /// removed without animation before each test starts.
        /// </summary>
        public PopupTests()
        {
            Forms.Init(null, null);
            foreach (var left in PopupNavigation.Instance.PopupStack)
            {
                MainLoop.Wait(MainLoop.Invoke(() => PopupNavigation.Instance.RemovePageAsync(left, false)));
            }
        }

        /// <summary>The popup on top, once it has finished moving in.</summary>
        static PopupPage Shown()
        {
            // Last() is the topmost popup and throws if nothing was pushed; the assert fails when
            // RunUntil returns false before the animation ends.
            var page = PopupNavigation.Instance.PopupStack.Last();
            Assert.True(MainLoop.RunUntil(() => !page.IsAnimating));
            return page;
        }

        /// <summary>
        /// Sends a click to the first button whose text matches exactly, as a user tap would; it
        /// throws if no such button exists.
        /// </summary>
        static void Tap(Page page, string text) =>
            MainLoop.Invoke(() => page.Descendants().OfType<Button>().First(b => b.Text == text).SendClicked());

        /// <summary>
        /// Polls the stack rather than checking it once, because the page stays on the stack while
        /// its exit animation runs.
        /// </summary>
        static bool Closes(Page page) => MainLoop.RunUntil(() => !PopupNavigation.Instance.PopupStack.Contains(page), 6000);

        [Fact]
        public void DialogReturnsTheTappedButton()
        {
            var vm = new PopupDialogViewModel { Title = "Game", Message = "Start the game?", LabelPositiveButton = "Play", LabelNeuteralButton = "Later", LabelNegativeButton = "Cancel" };
            var result = MainLoop.Invoke(() => DialogPopupPage.ShowPopupDialog(vm));
            var page = Shown();
            Assert.Contains(page.Descendants().OfType<Label>(), l => l.Text == "Start the game?");
            // Only visible buttons are counted, and the expected order is negative, neutral,
            // positive, which differs from the order the labels are set on the view model.
            Assert.Equal(new[] { "Cancel", "Later", "Play" }, page.Descendants().OfType<Button>().Where(b => b.IsVisible).Select(b => b.Text));

            Tap(page, "Later");

            // Tapping "Later" must resolve the awaited task with the neutral selection, not the
            // button text.
            Assert.Equal(SelectionType.NeuteralButton, MainLoop.Wait(result));
            Assert.True(Closes(page));
        }

        [Fact]
        public void ListReturnsTheTappedRow()
        {
            // The reference is kept so the result can be checked for identity with Assert.Same,
            // not just equal fields.
            var english = new ListItemModel { Id = 2, Title = "English" };
            var vm = new PopupListViewModel
            {
                Title = "Language",
                LabelNegativeButton = "Cancel",
                ListItems = new ObservableCollection<ListItemModel> { new ListItemModel { Id = 1, Title = "Deutsch" }, english },
            };
            var result = MainLoop.Invoke(() => ListViewPopupPage.ShowPopupList(vm));
            var page = Shown();

            // The row index is zero-based, so 1 taps "English", the second item.
            MainLoop.Invoke(() => page.Descendants().OfType<ListView>().Single().NotifyRowTapped(1, null));

            var chosen = MainLoop.Wait(result);
            Assert.Equal(SelectionType.ListeSingleSelection, chosen.Item1);
            Assert.Same(english, chosen.Item2);
            Assert.True(Closes(page));
        }

        [Fact]
        public void SnackbarReturnsItsAction()
        {
            // IsSticky keeps the snackbar from dismissing itself before the tap arrives.
            var vm = new PopupSnackBarViewModel { Message = "Item removed", ActionId = "undo", LabelActionButton = "Undo", IsSticky = true };
            var result = MainLoop.Invoke(() => SnackBarPopupPage.ShowSnackbar(vm));
            var page = Shown();

            Tap(page, "Undo");

            // The result is the ActionId "undo", not the button label "Undo".
            Assert.Equal("undo", MainLoop.Wait(result));
            Assert.True(Closes(page));
        }

        [Fact]
        public void SnackbarThatTimesOutReturnsNoAction()
        {
            // No tap is sent here, so after DismissTimeInMilli of 500 the snackbar closes itself.
            var vm = new PopupSnackBarViewModel { Message = "Saved", ActionId = "undo", LabelActionButton = "Undo", DismissTimeInMilli = 500 };
            var result = MainLoop.Invoke(() => SnackBarPopupPage.ShowSnackbar(vm));

            // A timed-out snackbar yields an empty string, and the stack is already empty once the
            // result is in.
            Assert.Equal("", MainLoop.Wait(result));
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public void CroutonShowsAndClosesItself()
        {
            // The crouton is pushed directly with PushAsync and must then leave the stack with no
            // input.
            var page = new CroutonPopupPage(new PopupCroutonViewModel { Message = "Saved" });
            MainLoop.Wait(MainLoop.Invoke(() => PopupNavigation.Instance.PushAsync(page)));
            Assert.Contains(page.Descendants().OfType<Label>(), l => l.Text == "Saved");

            Assert.True(Closes(page));
        }

        [Fact]
        public void LoadingPopupShowsAndCloses()
        {
            var page = new LoadingPopupPage("Loading");
            MainLoop.Wait(MainLoop.Invoke(() => page.ShowPopup()));
            // IsDialogeShown follows ShowPopup and ClosePopup together with the page's presence on
            // the stack.
            Assert.True(page.IsDialogeShown);
            Assert.Contains(page, PopupNavigation.Instance.PopupStack);

            MainLoop.Wait(MainLoop.Invoke(() => page.ClosePopup()));

            Assert.False(page.IsDialogeShown);
            Assert.DoesNotContain(page, PopupNavigation.Instance.PopupStack);
        }

        [Fact]
        public void PersistentLoadingPopupKeepsTheBackButton()
        {
            var page = new LoadingPopupPage("Loading");
            MainLoop.Wait(MainLoop.Invoke(() => page.ShowPopup(persistent: true)));

            // With persistent set, a back press returns false and leaves the loading page on
            // screen.
            Assert.False(MainLoop.Invoke(() => Rg.Plugins.Popup.Popup.SendBackPressed()));

            Assert.True(page.IsDialogeShown);
            // Closing here keeps the page from being left on the shared stack.
            MainLoop.Wait(MainLoop.Invoke(() => page.ClosePopup()));
        }
    }
}
