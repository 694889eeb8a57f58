/*
 * Builds the app's popup dialogs for Bluetooth, location and app-settings prompts, plus generic
 * alerts, loading screens and short status banners. Factory methods fill a PopupDialogViewModel or
 * PopupListViewModel with localized TextRes strings, swap button labels on iOS, and wrap the model
 * in a popup page that they return without showing it. Each dialog factory sets one of the
 * Handle...Action methods as the model's callback delegate; these handlers branch on the runtime
 * platform and the SelectionType received, first asking the platform dependency service to open a
 * specific settings page, then falling back to a step-list popup or the app's own settings through
 * CrossSettings. The alert helpers all go through CreateAlertDialog and
 * DialogPopupPage.ShowPopupDialog, whose task yields the user's selection. The class keeps no
 * state between calls.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Services;

using Xamarin.Forms;

using LannoLix.Common.Resources;
using LannoLix.Portable;

using Popups.Pages;
using Popups.ViewModels;
using Popups.Models;

using Plugin.Settings;

namespace LannoLix.Common.Helpers
{
    public static class DialogUtils
    {
        /*************************************** Bluetooth Dialogs ************************************/

        public static DialogPopupPage BluetoothRequiredDialog()
        {
            // The Android labels are set first and replaced below only when the runtime platform
            // is iOS.
            var labelPositiveButton = TextRes.Label_TURN_ON;
            var labelNegativeButton = TextRes.Label_CANCEL;

            // RuntimePlatform is compared as an exact string, so only the value "iOS" takes the
            // iOS labels; every other platform keeps the defaults.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                labelPositiveButton = TextRes.Label_OK;
                labelNegativeButton = TextRes.Label_Action_Open_Settings;
            }

            // HandleBluetoothDialogAction is wrapped as the model's TaskCompletedCallBack, so this
            // dialog's outcome is handled by the code below rather than by the caller.
            var dialogModel = new PopupDialogViewModel
            {
                Title = TextRes.Dialog_bluetooth_required_TITLE,
                Message = TextRes.Dialog_bluetooth_required_MESSAGE,
                Icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEARBY),
                LabelPositiveButton = labelPositiveButton,
                LabelNegativeButton = labelNegativeButton,
                CallBackDelegate = new PopupBaseViewModel.TaskCompletedCallBack(HandleBluetoothDialogAction)
            };

            return new DialogPopupPage(dialogModel);
        }

        /// <summary>
        /// Acts on just two cases: a Positive result on iOS and a Neutral result on Android; every
        /// other platform and selection combination does nothing.
        /// </summary>
        public static void HandleBluetoothDialogAction(SelectionType dialogResult, object result)
        {
            if (Device.RuntimePlatform.Equals("iOS")
                && dialogResult == SelectionType.Positive)
            {
                // must call the IOS-Dependency-Service to twist deep-Links to the 'Bluetooth-Settings-Page'
                if(!DependencyService.Get<IAppDependencyService>().RequestBluetoothSettingsPage())
                {
                    // Fallback when the dependency service reports it could not open the Bluetooth
                    // settings page: the manual step list is pushed with animation instead.
                    PopupNavigation.Instance.PushAsync(iOSEnableBluetoothTaskListDialog(), true);
                }
            }
            else if (Device.RuntimePlatform.Equals("Android")
                     && dialogResult == SelectionType.Neutral) // Neutral-Button enables Bluetooth -Button
            {
                // Calls the platform service with true; the returned value is discarded here.
                DependencyService.Get<IAppDependencyService>().IsBluetoothEnabled(true);
            }
        }

        /*************************************** Location Dialogs ************************************/

        public static DialogPopupPage EnableLocationDialog()
        {
            // Same label scheme as the Bluetooth dialog, but the Android positive button reads
            // Settings instead of Turn On.
            var labelPositiveButton = TextRes.Label_Action_Settings;
            var labelNegativeButton = TextRes.Label_CANCEL;

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                labelPositiveButton = TextRes.Label_OK;
                labelNegativeButton = TextRes.Label_Action_Settings;
            }

            var dialogModel = new PopupDialogViewModel
            {
                Title = TextRes.Dialog_check_location_settings_TITLE,
                Message = TextRes.Dialog_enable_location_settings_Message,
                Icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEARBY_POINT),
                LabelPositiveButton = labelPositiveButton,
                LabelNegativeButton = labelNegativeButton,
                CallBackDelegate = new PopupBaseViewModel.TaskCompletedCallBack(HandleEnableLocationDialogAction)
            };

            return new DialogPopupPage(dialogModel);
        }

        /// <summary>
        /// Builds a read-only instruction list: four steps, each with a text and a named image, and
        /// OK as the only button label set.
        /// </summary>
        public static ListViewPopupPage iOSEnableLocationTaskListDialog()
        {
            var dialogModel = new PopupListViewModel
            {
                Title = TextRes.ios_location_dialog_task_title,
                Subtitle = TextRes.ios_location_dialog_task_text,
                LabelNegativeButton = TextRes.Label_OK,
                ListItems = new ObservableCollection<ListItemModel>(new Collection<ListItemModel> {
                        new ListItemModel {
                            // Ids run 1 to 4 in display order, and Selectable is false on every
                            // item so the rows act as plain instructions.
                            Id = 1,
                            Title = TextRes.ios_location_dialog_task_1,
                            Image = "ios_settings_symbol",
                            Selectable = false
                        },
                        new ListItemModel {
                            Id = 2,
                            Title = TextRes.ios_location_dialog_task_2,
                            Image = "ios_privacy_symbol",
                            Selectable = false
                        },
                        new ListItemModel {
                            Id = 3,
                            Title = TextRes.ios_location_dialog_task_3,
                            Image = "ios_location_symbol",
                            Selectable = false
                        },
                        new ListItemModel {
                            Id = 4,
                            Title = TextRes.ios_location_dialog_task_4,
                            Image = "ios_switch_symbol",
                            Selectable = false
                        }
                    })
            };
            return new ListViewPopupPage(dialogModel);
        }

        /// <summary>
        /// Same shape as the location list, with three steps instead of four.
        /// </summary>
        public static ListViewPopupPage iOSEnableBluetoothTaskListDialog()
        {
            var dialogModel = new PopupListViewModel
            {
                Title = TextRes.ios_bluetooth_dialog_task_title,
                Subtitle = TextRes.ios_bluetooth_dialog_task_text,
                LabelNegativeButton = TextRes.Label_OK,
                ListItems = new ObservableCollection<ListItemModel>(new Collection<ListItemModel> {
                        new ListItemModel {
                            // Ids run 1 to 3 in display order; none of the rows can be selected.
                            Id = 1,
                            Title = TextRes.ios_bluetooth_dialog_task_1,
                            Image = "ios_settings_symbol",
                            Selectable = false
                        },
                        new ListItemModel {
                            Id = 2,
                            Title = TextRes.ios_bluetooth_dialog_task_2,
                            Image = "ios_bluetooth_symbol",
                            Selectable = false
                        },
                        new ListItemModel {
                            Id = 3,
                            Title = TextRes.ios_bluetooth_dialog_task_3,
                            Image = "ios_switch_symbol",
                            Selectable = false
                        }
                    })
            };

            return new ListViewPopupPage(dialogModel);
        }

        /// <summary>
        /// Uses else-if, so at most one branch runs: Android on Neutral, iOS on Positive; anything
        /// else is ignored.
        /// </summary>
        public static void HandleEnableLocationDialogAction(SelectionType dialogResult, object resultArgs)
        {
            if (dialogResult == SelectionType.Neutral
                && Device.RuntimePlatform.Equals("Android"))
            {
                // On Android the specific location settings page is tried first.
                if (!DependencyService.Get<IAppDependencyService>().RequestLocationSettingsPage())
                {
                    // Reached only when the location settings page could not be opened; the app's
                    // own settings page is the fallback.
                    CrossSettings.Current.OpenAppSettings();
                }
            }
            else if (dialogResult == SelectionType.Positive
                     && Device.RuntimePlatform.Equals("iOS"))
            {
                // must call the IOS-Dependency-Service to twist deep-Links to the 'Location-Settings-Page'
                if (!DependencyService.Get<IAppDependencyService>().RequestLocationSettingsPage())
                {
                    // On iOS the fallback is the manual step list rather than the app settings
                    // page.
                    PopupNavigation.Instance.PushAsync(iOSEnableLocationTaskListDialog(), true);
                }
            }
        }

        public static DialogPopupPage BetterLocationProviderRequiredDialog()
        {
            // The message defaults to the Android text and is replaced on iOS; the title and icon
            // are the same as in EnableLocationDialog.
            var labelMessage = TextRes.Android_Dialog_check_location_settings_MESSAGE;

            if (Device.RuntimePlatform.Equals("iOS"))
                labelMessage = TextRes.iOS_Dialog_check_location_settings_MESSAGE;

            var labelPositiveButton = TextRes.Label_Action_Settings;
            var labelNegativeButton = TextRes.Label_CANCEL;

            // The platform is checked a second time for the button labels, giving the same iOS
            // swap as EnableLocationDialog.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                labelPositiveButton = TextRes.Label_OK;
                labelNegativeButton = TextRes.Label_Action_Settings;
            }

            var dialogModel = new PopupDialogViewModel
            {
                Title = TextRes.Dialog_check_location_settings_TITLE,
                Message = labelMessage,
                Icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEARBY_POINT),
                LabelPositiveButton = labelPositiveButton,
                LabelNegativeButton = labelNegativeButton,
                CallBackDelegate = new PopupBaseViewModel.TaskCompletedCallBack(HandleBetterLocationDialogAction)
            };

            return new DialogPopupPage(dialogModel);
        }

        /// <summary>
        /// Two separate ifs rather than else-if; because each checks a different platform, at most
        /// one runs per call.
        /// </summary>
        public static void HandleBetterLocationDialogAction(SelectionType dialogResult, object resultArgs)
        {
            if (dialogResult == SelectionType.Neutral
                && Device.RuntimePlatform.Equals("Android"))
            {
                if (!DependencyService.Get<IAppDependencyService>().RequestLocationSettingsPage())
                {
                    // Fallback when the location settings page could not be opened on Android.
                    CrossSettings.Current.OpenAppSettings();
                }
            }

            // On iOS the app settings page is opened directly, with no attempt at the location
            // settings page first.
            if (dialogResult == SelectionType.Positive
                && Device.RuntimePlatform.Equals("iOS"))
                CrossSettings.Current.OpenAppSettings();
        }

        /// <summary>
        /// Title and message come from the caller; only the buttons, icon and callback are fixed
        /// here.
        /// </summary>
        public static DialogPopupPage OpenAppSettingsDialog(string title, string message)
        {
            var labelPositiveButton = TextRes.Label_Action_Settings;
            var labelNegativeButton = TextRes.Label_CANCEL;

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                // On iOS the Cancel text goes on the positive button and Settings on the negative
                // one, the reverse of the Android layout.
                labelPositiveButton = TextRes.Label_CANCEL;
                labelNegativeButton = TextRes.Label_Action_Settings;
            }

            var dialogModel = new PopupDialogViewModel
            {
                Title = title,
                Message = message,
                Icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_SETTINGS),
                LabelPositiveButton = labelPositiveButton,
                LabelNegativeButton = labelNegativeButton,
                CallBackDelegate = new PopupBaseViewModel.TaskCompletedCallBack(HandleOpenAppSettingsDialogAction)
            };

            return new DialogPopupPage(dialogModel);
        }

        /// <summary>
        /// Both branches call OpenAppSettings; they differ only in which platform and selection
        /// trigger it.
        /// </summary>
        public static void HandleOpenAppSettingsDialogAction(SelectionType dialogResult, object resultArgs)
        {
            if (dialogResult == SelectionType.Neutral
                && Device.RuntimePlatform.Equals("Android"))
                CrossSettings.Current.OpenAppSettings();

            if (dialogResult == SelectionType.Positive
                && Device.RuntimePlatform.Equals("iOS"))
                CrossSettings.Current.OpenAppSettings();
        }

        /// <summary>
        /// One-button alert; the task completes when the popup's task from ShowPopupDialog
        /// completes, and its SelectionType is discarded.
        /// </summary>
        public static async Task BeaconManagerInitFailed()
        {
            await DisplayAlert(TextRes.Dialog_Alert_TITLE, TextRes.Dialog_Alert_Missing_Beacon_Manager_MESSAGE, TextRes.Label_OK);
        }

        public static async Task<SelectionType> PermissionRationaleDialog()
        {
            // The caller receives the SelectionType from the popup's task, with OK and Cancel as
            // the positive and negative labels.
            var result = await DisplayAlert(TextRes.Dialog_Permission_TITLE, TextRes.Dialog_Permission_Rationale_MESSAGE, TextRes.Label_OK, TextRes.Label_CANCEL);
            return result;
        }

        public static async Task<SelectionType> PermissionDeniedDialog(Action<SelectionType> action)
        {
            // Same two-button layout as the rationale dialog, differing only in the message text.
            var result = await DisplayAlert(TextRes.Dialog_Permission_TITLE, TextRes.Dialog_Permission_Denied_MESSAGE, TextRes.Label_OK, TextRes.Label_CANCEL);
            return result;
        }

        /*************************************** ALERT DIALOG STUFF ************************************/

        internal static Task<SelectionType> DisplayAlert(string title, string message, string positivButton = "", string negativeButton = "", string neateralButton = "", string subtitle = "", ImageSource icon = null, string image = "")
        {
            // Unspecified labels stay empty strings, except the positive label, which
            // CreateAlertDialog replaces with OK when it is blank.
            var dialogModel = CreateAlertDialog(title, message, positivButton, negativeButton, neateralButton, subtitle, icon, image);
            var taskResult = DisplayAlert(dialogModel);
            return taskResult;
        }

        /// <summary>
        /// persistent is forwarded to ShowPopupDialog; the overload above always leaves it false.
        /// </summary>
        internal static Task<SelectionType> DisplayAlert(PopupDialogViewModel dialogModel, bool persistent = false)
        {
            var taskResult = DialogPopupPage.ShowPopupDialog(dialogModel, persistent);
            return taskResult;
        }

        public static PopupDialogViewModel CreateAlertDialog(string title, string message, string positivButton = "", string negativeButton = "", string neuteralButton = "", string subtitle = "", ImageSource icon = null, string image = "")
        {
            // Only the positive label gets a fallback: a null, empty or whitespace value becomes
            // Label_OK, so CreateAlertDialog("T", "M") yields an OK positive button with empty
            // negative and neutral labels.
            var dialogModel = new PopupDialogViewModel
            {
                Title = title,
                Subtitle = subtitle,
                Message = message,
                Icon = icon,
                Image = image,
                LabelNegativeButton = negativeButton,
                LabelNeuteralButton = neuteralButton,
                LabelPositiveButton = (!string.IsNullOrWhiteSpace(positivButton) ? positivButton : TextRes.Label_OK)
            };

            return dialogModel;
        }

        public static LoadingPopupPage LoadingScreenPopup(string text, string textColor, string backgroundColor, double transparency = 1, string indicatorColor = "")
        {
            // The page starts with empty strings and is then set up through chained calls; each
            // call returns the page, so the final call's result is what is returned.
            var loadingScreen = new LoadingPopupPage("", "");

            // Applied in order: text and its color, indicator color (empty by default), then
            // background color with transparency, which defaults to 1.
            return loadingScreen.LoadingText(text, textColor)
                                .LoadingIndicatorColor(indicatorColor)
                                .LoadingBackgroundColor(backgroundColor, transparency);
        }

        internal static void ShowStatusMessage(string message, Color statusColor)
        {
            // Null, empty or whitespace messages return at once and show nothing.
            if (string.IsNullOrWhiteSpace(message)) return;

            // A foreground color for the message text is derived from the status color through
            // ColorHelper.
            Color textColor = Util.Helpers.ColorHelper.GetThemeBasedForegroundColor(statusColor);

            // The push is posted to the main thread, so this method returns before the banner
            // appears; both colors are converted to hex strings with the flag true before going
            // into the view model.
            Device.BeginInvokeOnMainThread(async () =>
                await PopupNavigation.Instance.PushAsync(
                    new CroutonPopupPage(
                        new PopupCroutonViewModel
                        {
                            Message = message,
                            FillColor = Util.Helpers.ColorHelper.GetHexColorString(statusColor, true),
                            TextColorMessage = Util.Helpers.ColorHelper.GetHexColorString(textColor, true)
                        }), true)
            );
        }
    }
}
