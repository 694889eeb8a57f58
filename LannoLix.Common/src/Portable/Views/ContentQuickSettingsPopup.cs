/*
 * Builds a popup with one settings section for choosing content language and audience, and lets
 * callers await its dismissal. ShowQuicSettings pushes the popup and then awaits a task that
 * OnDisappearing completes. A tap reaches HandleOnTapped either through an item's TapCommand or
 * through Handle_ItemTapped. HandleOnTapped opens the matching selection dialog and refreshes that
 * item's icon and text. LanguageSettings and AudienceSettings look items up by their preference
 * key, so calling them again from OnAppearing refreshes the items already shown.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using Plugin.SettingsPage.Models;
using Plugin.SettingsPage.ViewModels;
using Plugin.SettingsPage.Views;

using Xamarin.Forms;
using Popups.Pages;

using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;

using LannoLix.Common.BeaconGuide.Helpers;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace LannoLix.Portable.Views
{
	public class ContentQuickSettingsPopup : SettingsPopupPage
	{

        /// <summary>
        /// Raised with null event args after each language or audience tap is handled, whether or
        /// not the dialog reported a change.
        /// </summary>
        public
		EventHandler OnQuickSettingsUpdated;
        
		/// <summary>
		/// Created by GetResult and completed with true by OnDisappearing; while it is still null,
		/// OnDisappearing completes nothing.
		/// </summary>
		private TaskCompletionSource<bool> CallBackTaskCompletionSource;

		/// <summary>
		/// Returns true once the popup has disappeared, and false if awaiting or removing it
		/// throws, since every exception is caught here.
		/// </summary>
		public static async Task<bool> ShowQuicSettings()
		{
			ContentQuickSettingsPopup popup = new ContentQuickSettingsPopup ();
			bool result = false;
			await PopupNavigation.Instance.PushAsync (popup, true);

			try
			{
				result = await popup.GetResult ();
				// The popup may already have been dismissed by the user or by Close. Popping only
				// when the stack still holds this popup avoids removing an unrelated page.
				if (PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Contains(popup))
					await PopupNavigation.Instance.RemovePageAsync (popup, true);
			}
			catch(OperationCanceledException) { }
			catch(Exception) { }
			return result;
		}

		/// <summary>
		/// Each call replaces the completion source, so on disappearing only the task from the
		/// latest call is completed.
		/// </summary>
		public Task<bool> GetResult()
		{
			CallBackTaskCompletionSource = new TaskCompletionSource<bool>();
			return CallBackTaskCompletionSource.Task;
		}

		public ContentQuickSettingsPopup() : base ()
		{	
            BackgroundColor = Color.Black.MultiplyAlpha(0.4);
            EmbeddedImageSettingsItem languageSettings = LanguageSettings();
            EmbeddedImageSettingsItem audienceSettings = AudienceSettings();

            // The section is added only when at least one of the two selections is available; with
            // neither, the popup shows no section.
            if (languageSettings != null || audienceSettings != null)
            {

                SettingsSection configInfoSection = CreateSettingsSection(TextRes.Label_Action_Settings);

                if (languageSettings != null)
                    configInfoSection.Add(languageSettings);

                if (audienceSettings != null)
                    configInfoSection.Add(audienceSettings);

                AddSection(configInfoSection);

            }
            
		}

		public async void Close()
		{
			// Removes this popup only while it is on the stack, so a second call, or a call after
			// the user dismissed it, does nothing.
			if(PopupNavigation.Instance?.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0 && PopupNavigation.Instance.PopupStack.Contains(this))
				await PopupNavigation.Instance.RemovePageAsync (this, true);
			
		}

        private void AddSection(SettingsSection section)
		{
			// Empty sections, or a view model without settings data, are skipped; otherwise each
			// item gets the medium title font and the small description font before the section is
			// added.
			if (section != null && section.Any() && ViewModel?.SettingsData != null)
            {

                foreach (SettingsItem settingsItem in section)
                {
                    settingsItem.TitleFontSize = AppConfigResources.MediumFontSize;
                    settingsItem.DescriptionFontSize = AppConfigResources.SmallFontSize;
                }

                ViewModel.SettingsData.Add(section);
			}
		}

		private SettingsSection CreateSettingsSection(string sectionTitle, string textColor = "", string backgroundColor = "")
		{

            // An empty or whitespace color falls back to the app defaults. For the text color, the
            // primary color is used with a theme-based foreground for the background as the
            // validator's alternative, and the result is then checked for contrast against the
            // background.
            Color contentSectionBackgroundColor = string.IsNullOrWhiteSpace(backgroundColor) ? AppConfigResources.ColorListSectionColor : Color.FromHex(backgroundColor);
            Color contentSectionTextColor = ColorHelper.ValidateBackgroundColorContrast(ColorHelper.ColorValidateHexColorAndAlpha(string.IsNullOrWhiteSpace(textColor) ? AppConfigResources.ColorPrimaryHex : textColor, ColorHelper.GetThemeBasedForegroundColor(contentSectionBackgroundColor), 0.7), contentSectionBackgroundColor, 0.69);

            return new SettingsSection() { LongName = sectionTitle, SectionTextColor = contentSectionTextColor, 
				                                                SectionColor = contentSectionBackgroundColor, SectionFontSize = AppConfigResources.SmallFontSize };
		} 

        protected override void OnAppearing()
		{
			base.OnAppearing ();
            // The return values are discarded: the effect is that items already held under the
            // same key are refreshed in place with the current language and audience.
            LanguageSettings();
            AudienceSettings();
        }

		protected override void OnDisappearing()
		{
			if (CallBackTaskCompletionSource != null)
				CallBackTaskCompletionSource.SetResult (true);
			base.OnDisappearing();
		}
			
        private EmbeddedImageSettingsItem LanguageSettings()
        {
			if (LannoLixImpl.IsLanguageSelectionAvailable())
			{

				// Reusing the item found by key keeps the one already in the section, so a refresh
				// changes what is displayed rather than building a detached copy.
				EmbeddedImageSettingsItem settingsItem = GetSettingsItem(LannoLixImpl.ConfigPreferenceKey("LanguageSelectedImageKey")) as EmbeddedImageSettingsItem;
				if (settingsItem == null)
					settingsItem = new EmbeddedImageSettingsItem(Plugin.Settings.CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey("LanguageSelectedImageKey"), EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_LANGUAGE));

				settingsItem.Title = TextRes.Dialog_Language_TITLE;
				// Without a chosen language, the description shows the change label instead of a
				// name.
				settingsItem.Description = LannoLixImpl.ContentLanguage?.Name ?? TextRes.Label_Action_Item_Change;

				// The symbol is sized for list icons; with no language, no symbol or no URL, the
				// value falls back to the embedded language icon.
				string contentLanguageSymbol = (LannoLixImpl.ContentLanguage?.Symbol).SetSymbolParameters(Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
				settingsItem.Value = string.IsNullOrWhiteSpace(contentLanguageSymbol) ? EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_LANGUAGE) : contentLanguageSymbol;

				settingsItem.CellType = SettingsItem.SettingsType.HtmlContent;
				// A tap runs OnTapped, which expects the string form of its argument to be the
				// item key.
				settingsItem.TapCommand = new Command(OnTapped);

				return settingsItem;
			}

			// Null tells the constructor to leave this item out of the section.
			return null;

		}

		/// <summary>
		/// Follows the same steps as LanguageSettings, using the audience key, the audience name
		/// and the audience icon.
		/// </summary>
		private EmbeddedImageSettingsItem AudienceSettings()
		{
			if (LannoLixImpl.IsAudienceSelectionAvailable())
			{
				EmbeddedImageSettingsItem settingsItem = GetSettingsItem(LannoLixImpl.ConfigPreferenceKey("AudienceSelectedImageKey")) as EmbeddedImageSettingsItem;
				if (settingsItem == null)
					settingsItem = new EmbeddedImageSettingsItem(Plugin.Settings.CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey("AudienceSelectedImageKey"), EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_AUDIENCE));

				settingsItem.Title = TextRes.Dialog_Audience_TITLE;
				settingsItem.Description = LannoLixImpl.ContentAudience?.Name ?? TextRes.Label_Action_Item_Change;

				string contentAudienceSymbol = (LannoLixImpl.ContentAudience?.Symbol).SetSymbolParameters(Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
				settingsItem.Value = string.IsNullOrWhiteSpace(contentAudienceSymbol) ? EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_AUDIENCE) : contentAudienceSymbol;

				settingsItem.CellType = SettingsItem.SettingsType.HtmlContent;
				settingsItem.TapCommand = new Command(OnTapped);

				return settingsItem;
			}

			return null;
		}
		/// <summary>
		/// Only language and audience items go through HandleOnTapped. The base handler then runs
		/// for every non-null item, while a null item returns before reaching it.
		/// </summary>
		public override async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null)
				return;

			var selectedSetting = e.Item;
			SettingsItem item = selectedSetting as SettingsItem;

			if (item != null)
            {
                if (LannoLixImpl.ConfigPreferenceKey("LanguageSelectedImageKey").Equals(item?.Key) || LannoLixImpl.ConfigPreferenceKey("AudienceSelectedImageKey").Equals(item?.Key))
                {
					await HandleOnTapped(item);
				}
            }

            base.Handle_ItemTapped (sender, e);
		}

        public override async void OnTapped(object s)
		{

            // The argument is turned into a key; a key with no matching item yields null, which
            // HandleOnTapped ignores.
            await HandleOnTapped (GetSettingsItem(s.ToString()));
		}

        private async Task HandleOnTapped(SettingsItem settingsItem)
        {
            if (settingsItem != null)
			{

				if (settingsItem.Key.Equals(LannoLixImpl.ConfigPreferenceKey("LanguageSelectedImageKey")))
				{
					// The item is updated only when the dialog returns true. The update falls back
					// to an empty description rather than the change label used at creation, so a
					// cleared language leaves the description blank.
					if (await GuideContentHelper.ShowAllContentLanguagesDialog())
					{
						string contentLanguageSymbol = (LannoLixImpl.ContentLanguage?.Symbol).SetSymbolParameters(Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
						settingsItem.Value = string.IsNullOrWhiteSpace(contentLanguageSymbol) ? EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_LANGUAGE) : contentLanguageSymbol;
						settingsItem.Description = LannoLixImpl.ContentLanguage?.Name ?? string.Empty;
                    }
						
                    // Raised even when the dialog returned false, so subscribers must not assume
                    // that anything changed.
                    OnQuickSettingsUpdated?.Invoke(this, null);
				}

				else if (settingsItem.Key.Equals(LannoLixImpl.ConfigPreferenceKey("AudienceSelectedImageKey")))
				{
					// Same flow as the language branch: the icon and name are refreshed only on a
					// true result, and the event is raised either way.
					if (await GuideContentHelper.ShowAllContentAudienceDialog())
					{
						string contentAudienceSymbol = (LannoLixImpl.ContentAudience?.Symbol).SetSymbolParameters(Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
						settingsItem.Value = string.IsNullOrWhiteSpace(contentAudienceSymbol) ? EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_AUDIENCE) : contentAudienceSymbol;
						settingsItem.Description = LannoLixImpl.ContentAudience?.Name ?? string.Empty;
                    }
						
                    OnQuickSettingsUpdated?.Invoke(this, null);
				}

			}

		}

	}

}
