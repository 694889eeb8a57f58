/*
 * Onboarding carousel page that adds a notification-permission task to the plugin's task flow.
 * Task status checks and task runs mark required items done. Items whose task string equals
 * NotificationPermission go through an iOS-only permission request, and its answer arrives later
 * through OnNotificationPermissionGranted. When the user finishes, a MessagingCenter message is
 * sent, keyed MenuPage when the page is embedded or MainPage otherwise.
 */
using static LannoLix.Common.Helpers.Constants;

using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using Forum.Models;

using Popups.Models;
using Popups.ViewModels;
using Plugin.Onboarding;
using Plugin.Settings.Abstractions;

namespace LannoLix.Common.Pages
{
    /// <summary>
    /// Use this page to wrap Plugin.Onboarding for your app.
    /// Needs Plugin.Onboarding to work.
    /// </summary>
    public class OnboardingPage : OnboardingCarousel
    {
        public OnboardingPage()
        {
        }

        public OnboardingPage(OnboardingViewModel intro, bool embedded = false) : base(intro)
        {
            // hide Navigation bar on this page
            NavigationPage.SetHasNavigationBar(this, false);
            Embedded = embedded;
        }

        public bool Embedded { get; private set; }

        public bool NotificationPermissionGranted { get; private set; }

        public override void OnDone()
        {
            // Navigate or do other stuff when user finish the onboarding
            if (Embedded)
            {
                // Rewinds the carousel to its first item before the menu message goes out.
                GoToFirstPage();
                MessagingCenter.Send(this, MenuPage);
            }
            else
            {
                MessagingCenter.Send(this, MainPage);
            }
        }

        async Task<bool> CheckNotificationPermission(OnboardingItem item)
        {
            // On other platforms nothing is requested. The method returns true in every case, so
            // callers mark the item done at once and do not wait for the permission answer.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // check if permission was granted
                if (!item.IsTaskDone)
                    await ShowOnboardingTaskDialogAsync(item);

                // The callback can run after this method has returned; it only records the answer
                // in NotificationPermissionGranted.
                DependencyService.Get<IAppDependencyService>().iOSCheckNotificationPermission(OnNotificationPermissionGranted);
            }

            return true;
        }

        public override async Task<bool> CheckOnboardingTaskStatusAsync(OnboardingItem item)
        {
            // check notification permissions since they can be changed in settings
            if (item.OnboardingTask is string taskString && item.IsTaskRequired && !item.IsTaskDone)
            {
                // Only the notification task is rechecked here. Other required, unfinished tasks
                // reach the base check unchanged.
                if (taskString.Equals(NotificationPermission))
                {
                    item.IsTaskDone = await CheckNotificationPermission(item);
                }
            }

            return await base.CheckOnboardingTaskStatusAsync(item);
        }

        public override async Task<bool> ShowOnboardingTaskDialogAsync(OnboardingItem item, bool cancelable = false)
        {
            // If the dialog text is empty or whitespace, no dialog is shown and the method returns
            // false.
            if (!String.IsNullOrWhiteSpace(item.TaskDialogText))
            {
                PopupDialogViewModel dialog = DialogUtils.CreateAlertDialog(item.Title, item.TaskDialogText, TextRes.Label_OK);

                // With cancelable set, the single-OK dialog is replaced by one with Settings and
                // Later labels.
                if (cancelable)
                    dialog = DialogUtils.CreateAlertDialog(item.Title, item.TaskDialogText, TextRes.Label_Action_Settings, TextRes.Label_Action_Item_Later);

                SelectionType result = await DialogUtils.DisplayAlert(dialog);

                // Only a NEGATIVE selection yields true; any other result returns false.
                if (result == SelectionType.NEGATIVE)
                    return true;
            }

            return false;
        }

        public override async Task<bool> DoOnboardingTaskAsync(OnboardingItem item, bool showRationalDialog)
        {
            // Any other required task with a string key is marked done without doing any work.
            // Tasks that are not required, or whose key is not a string, keep their flag as it is.
            if (item.OnboardingTask is string taskString && item.IsTaskRequired)
            {
                if (taskString.Equals(NotificationPermission))
                {
                    item.IsTaskDone = await CheckNotificationPermission(item);
                }
                else
                {
                    item.IsTaskDone = true;
                }
            }

            return await base.DoOnboardingTaskAsync(item, showRationalDialog);
        }

        /// <summary>
        /// handler that is called after user responses to notification permission request
        /// </summary>
        /// <param name="granted"></param>
        public void OnNotificationPermissionGranted(bool granted)
        {
            // The property is set through the main-thread dispatcher, so it changes only when the
            // queued action runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (!granted)
                {
                }

                NotificationPermissionGranted = granted;
            });
        }
    }
}
