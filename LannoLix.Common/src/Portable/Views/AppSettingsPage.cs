/*
 * Builds a settings screen as a list of titled sections of SettingsItem rows, each bound to a key
 * in CrossSettings.Current. The constructor creates sections in display order: notifications, then
 * guide, visuals and help (only when the config is a VenueConfiguration), then app info.
 * AddSection styles each item and appends the section to the view model, dropping empty sections.
 * Language and audience rows are rebuilt on OnAppearing and updated after a selection dialog. Taps
 * on those rows and on the version row are intercepted in Handle_ItemTapped before falling back to
 * the base handling.
 */
using System;
using System.Linq;
using System.Windows.Input;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

using Plugin.SettingsPage.Models;
using Plugin.SettingsPage.ViewModels;
using Plugin.SettingsPage.Views;

using LannoLix.Common;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;


using LannoLix.Util.Helpers;

using Lottie.Forms;
using Forum.Models;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace LannoLix.Portable.Views
{
	public class AppSettingsPage : SettingsContentPage
	{
		BaseConfig Config { get; set; }

		public AppSettingsPage (BaseConfig baseConfig) : base()
		{
			// Set background to prevent list flicker on opening page
			BackgroundColor = Color.White;

			// The constructor keeps the configuration here; venue-only sections below are driven
			// by it.
			Config = baseConfig;

			SettingsSection notificationSettingsSection = CreateSettingsSection(TextRes.Settings_Section_Title_Notifications);

			// The three notification keys are stored as plain strings, unlike the venue items
			// below, whose keys go through ConfigPreferenceKey. All three default to true.
			var guideControlCenterItem = new SettingsItem (CrossSettings.Current, "GuideNearbyNotificationsKey", true)
			{
				Title = TextRes.Settings_Item_Title_Notifications,
				Description = TextRes.Settings_Item_Description_Notification,
				CellType = SettingsItem.SettingsType.Default,
			};

			notificationSettingsSection.Add(guideControlCenterItem);

			var guideVibrateEnabledItem = new SettingsItem (CrossSettings.Current, "GuideVibrateNotificationsKey", true)
			{
				Title = TextRes.Settings_Item_Title_Vibrate,
				Description = TextRes.Settings_Item_Description_Vibrate,
				CellType = SettingsItem.SettingsType.Default,
			};

			notificationSettingsSection.Add(guideVibrateEnabledItem);

			var guideControlCenterOpenItem = new SettingsItem (CrossSettings.Current, "GuideOpenNotificationsKey", true)
			{
				Title = TextRes.Settings_Item_Title_Open_Guide,
				Description = TextRes.Settings_Item_Description_Open_Guide,
				CellType = SettingsItem.SettingsType.Default,
			};

			notificationSettingsSection.Add(guideControlCenterOpenItem);

			AddSection (notificationSettingsSection);

			// The as-cast yields null for any other BaseConfig subtype, so the guide, visuals and
			// help sections are skipped entirely.
			var venueConfig = Config as VenueConfiguration;
			if (venueConfig != null)
			{
				EmbeddedImageSettingsItem languageSettingsItem = LanguageSettings();
				EmbeddedImageSettingsItem audienceSettingsItem = AudienceSettings();

				// Each builder returns null when its selection is unavailable, so the guide
				// section is created only if at least one row exists.
				if (languageSettingsItem != null || audienceSettingsItem != null)
				{
					SettingsSection guideSettingsSection = CreateSettingsSection(TextRes.Settings_Section_Title_Guide);

					if (languageSettingsItem != null)
						guideSettingsSection.Add(languageSettingsItem);

					if (audienceSettingsItem != null)
						guideSettingsSection.Add(audienceSettingsItem);

					AddSection (guideSettingsSection);

				}

				// This section is always created, but AddSection discards it if none of the three
				// option flags below added a row.
				SettingsSection guideVisualsSettingsSection = CreateSettingsSection(TextRes.Settings_Section_Title_Visuals);

				if(venueConfig.SettingsShowGuideUseCardLayoutOption)
				{
					// The venue configuration supplies both whether the row is shown and its
					// default value, used until the user changes the stored key.
					var guideCardLayoutItem = new SettingsItem (CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideUseCardLayoutKey), venueConfig.GuideUseCardLayout)
					{
						Title = TextRes.Settings_Item_Title_Guide_Layout,
						Description = TextRes.Settings_Item_Description_Guide_Layout,
						CellType = SettingsItem.SettingsType.Default,
					};

					guideVisualsSettingsSection.Add(guideCardLayoutItem);
				}

				if(venueConfig.SettingsShowGuideUseDarkThemeOption)
				{
					var guideUseThemeItem = new SettingsItem (CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideUseDarkThemeKey), venueConfig.GuideShowDarkTheme)
					{
						Title = TextRes.Settings_Item_Title_Guide_Theme,
						Description = TextRes.Settings_Item_Description_Guide_Theme,
						CellType = SettingsItem.SettingsType.Default,
					};

					guideVisualsSettingsSection.Add(guideUseThemeItem);
				}

				if(venueConfig.SettingsShowGuideHideTitlebarOption)
				{
					var guideUseTitlebarItem = new SettingsItem (CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey(Constants.IsFullScreenGuide), venueConfig.GuideHidePageTitleBar)
					{
						Title = TextRes.Settings_Item_Title_Guide_NavigationBar,
						Description = TextRes.Settings_Item_Description_Guide_NavigationBar,
						CellType = SettingsItem.SettingsType.Default,
					};

					guideVisualsSettingsSection.Add(guideUseTitlebarItem);
				}

				AddSection (guideVisualsSettingsSection);

				SettingsSection guideHelpSettingsSection = CreateSettingsSection(TextRes.Settings_Section_Title_Help);

				if(venueConfig.SettingsShowGuideOnboardingOption)
				{
					var onboardGuideItem = new SettingsItem (CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey(Constants.OnGuideShowIntroKey), venueConfig.GuideShowOnboarding)
					{
						Title = TextRes.Settings_Item_Title_Guide_ShowIntro,
						Description = TextRes.Settings_Item_Description_Guide_Help,
						CellType = SettingsItem.SettingsType.Default,
					};
					guideHelpSettingsSection.Add(onboardGuideItem);
				}

				// Both game dialog toggles require a games page in the venue localization and
				// games being available. Each defaults to true.
				if (venueConfig.VenueLocalization.GamesPage != null && LannoLixImpl.IsGamesAvailable())
				{
					var guideStartGameDialogToogleItem = new SettingsItem(CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey ("ToogleGameplayStartDialogKey"), true)
					{
						Title = TextRes.Settings_Item_Title_start_game_dialog,
						Description = TextRes.Settings_Item_Description_start_game_dialog,
						CellType = SettingsItem.SettingsType.Default,
					};
					guideHelpSettingsSection.Add(guideStartGameDialogToogleItem);

					var guideStopGameDialogToogleItem = new SettingsItem(CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey ("ToogleGameplayStopDialogKey"), true)
					{
						Title = TextRes.Settings_Item_Title_stop_game_dialog,
						Description = TextRes.Settings_Item_Description_stop_game_dialog,
						CellType = SettingsItem.SettingsType.Default,
					};
					guideHelpSettingsSection.Add(guideStopGameDialogToogleItem);
				}

				AddSection (guideHelpSettingsSection);
			}

			SettingsSection appInfoSettingsSection = CreateSettingsSection(TextRes.Settings_Section_Title_App_Info);

			// Android shows the version first and the build in parentheses; other platforms
			// reverse it, e.g. version 1.2.3 and build 45 give "1.2.3 (45)" on Android and "45
			// (1.2.3)" elsewhere.
			string versionNameWithBuildString = Device.RuntimePlatform == Device.Android
				? AppInfo.VersionString + " (" + AppInfo.BuildString + ")"
				: AppInfo.BuildString + " (" + AppInfo.VersionString + ")";

			// Bound to "TestModeToggledKey" with default false, and set to require four taps with
			// a 250 ms tolerance. Handle_ItemTapped reads its boolean Value to switch test mode.
			var clientVersionInfoItem = new SettingsEnableItem(CrossSettings.Current, "TestModeToggledKey", false)
			{
				Title = TextRes.Label_App_Version_Title + ": " + versionNameWithBuildString,
				Description = TextRes.Label_App_Identifier_Title + ": " + Settings.DeviceId,
				NumberOfTapsRequired = 4, ToleranceInMs = 250,
			};

			appInfoSettingsSection.Add(clientVersionInfoItem);

			AddSection (appInfoSettingsSection);

		}

		/// <summary>
		/// A section is added only if it is non-null, has at least one item and the view model's
		/// SettingsData exists. Before adding, every item gets the shared title and description
		/// font sizes, so fonts set on items earlier are overwritten.
		/// </summary>
		void AddSection(SettingsSection section)
		{
			if (section != null && section.Any() && ViewModel?.SettingsData != null)
			{
				foreach (SettingsItem item in section)
				{
					item.TitleFontSize = AppConfigResources.MediumFontSize;
					item.DescriptionFontSize = AppConfigResources.SmallFontSize;
				}

				ViewModel.SettingsData.Add(section);
			}
		}
		/// <summary>
		/// An empty or whitespace color argument means "use the app default". The constructor never
		/// passes colors, so both defaults always apply there.
		/// </summary>
		SettingsSection CreateSettingsSection (string sectionTitle, string textColor = "", string backgroundColor ="")
		{
			var bgColor = string.IsNullOrWhiteSpace (backgroundColor) ? AppConfigResources.ColorListSectionColor : Color.FromHex(backgroundColor);

			// The text color starts from the given hex or the primary color and is checked by
			// ColorHelper. A theme-based foreground for the background is the fallback. The result
			// is then checked for contrast against the background.
			var fgColor = ColorHelper.ValidateBackgroundColorContrast(ColorHelper.ColorValidateHexColorAndAlpha(
				string.IsNullOrWhiteSpace(textColor) ? AppConfigResources.ColorPrimaryHex : textColor,
				ColorHelper.GetThemeBasedForegroundColor(bgColor), 0.7), bgColor, 0.69);

			return new SettingsSection
			{
				LongName = sectionTitle,
				SectionTextColor = fgColor,
				SectionColor = bgColor,
				SectionFontSize = AppConfigResources.SmallFontSize
			};
		}

		/// <summary>
		/// Rebuilding the language and audience rows here refreshes items already on the page,
		/// since each builder updates the instance GetSettingsItem finds. The returned items are
		/// not added again.
		/// </summary>
		protected override void OnAppearing () {
			base.OnAppearing ();
			LanguageSettings ();
			AudienceSettings ();
		}


		/// <summary>
		/// Returns null when language selection is unavailable. If GetSettingsItem yields an
		/// EmbeddedImageSettingsItem for the key, that instance is reused; otherwise a new one is
		/// created with the shared language icon as default.
		/// </summary>
		EmbeddedImageSettingsItem LanguageSettings()
		{
			if (LannoLixImpl.IsLanguageSelectionAvailable())
			{
				var languageSettingsItem = GetSettingsItem (LannoLixImpl.ConfigPreferenceKey("LanguageSelectedImageKey")) as EmbeddedImageSettingsItem ?? new EmbeddedImageSettingsItem(CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey("LanguageSelectedImageKey"),
					EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_LANGUAGE));

				languageSettingsItem.Title = TextRes.Dialog_Language_TITLE;
				// Without a content language the description shows the generic "change" label.
				languageSettingsItem.Description = LannoLixImpl.ContentLanguage?.Name ?? TextRes.Label_Action_Item_Change;
				var symbol = GuideContentHelper.SetSymbolParameters(LannoLixImpl.ContentLanguage?.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
				// A blank symbol URL, including a null language or symbol, falls back to the
				// embedded language icon.
				languageSettingsItem.Value = string.IsNullOrWhiteSpace(symbol) ? EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_LANGUAGE) : symbol;
				languageSettingsItem.CellType = SettingsItem.SettingsType.Img;
				// Tapping the image routes through OnTapped to HandleOnTapped, the same path as a
				// list tap.
				languageSettingsItem.TapCommand = new Command(OnTapped);

				return languageSettingsItem;
			} 

			return null;
		}

		/// <summary>
		/// Mirrors LanguageSettings for the audience key, audience name and audience icon. It
		/// returns null when audience selection is unavailable.
		/// </summary>
		EmbeddedImageSettingsItem AudienceSettings()
		{
			if (LannoLixImpl.IsAudienceSelectionAvailable())
			{
				var audienceSettingsItem = GetSettingsItem (LannoLixImpl.ConfigPreferenceKey("AudienceSelectedImageKey")) as EmbeddedImageSettingsItem ?? new EmbeddedImageSettingsItem(CrossSettings.Current, LannoLixImpl.ConfigPreferenceKey("AudienceSelectedImageKey"),
					EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_AUDIENCE));

				audienceSettingsItem.Title = TextRes.Dialog_Audience_TITLE;
				audienceSettingsItem.Description = LannoLixImpl.ContentAudience?.Name ?? TextRes.Label_Action_Item_Change;
				var symbol = GuideContentHelper.SetSymbolParameters(LannoLixImpl.ContentAudience?.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
				audienceSettingsItem.Value = string.IsNullOrWhiteSpace(symbol) ? EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_AUDIENCE) : symbol;
				audienceSettingsItem.CellType = SettingsItem.SettingsType.Img;
				audienceSettingsItem.TapCommand = new Command(OnTapped);

				return audienceSettingsItem;
			} 

			return null;
		}

		public override async void Handle_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			if (e.Item != null)
			{
				var item = e.Item as SettingsItem;
				if (item != null)
				{
					// Language and audience taps are handled fully here and return early, so
					// base.Handle_ItemTapped is not called for them.
					if (LannoLixImpl.ConfigPreferenceKey("LanguageSelectedImageKey").Equals (item?.Key) ||
						LannoLixImpl.ConfigPreferenceKey("AudienceSelectedImageKey").Equals (item?.Key))
					{
						await HandleOnTapped (item);
						return;
					} 
					else if ("TestModeToggledKey".Equals (item?.Key)) {
						var value = item.Value;

						// Only a boolean true Value leads to test-mode handling. False or
						// non-boolean values fall through to the base handler.
						if (value is bool) {
							var isInTestMode = (bool)value;

							if (isInTestMode) {
								// The first qualifying tap only turns test mode on and reloads the
								// app configuration, then returns without base handling. Later
								// taps, once test mode is on, open the test mode page instead.
								if (!LannoLixImpl.IsAppInTestMode)
								{
									LannoLixImpl.IsAppInTestMode = true;

									LannoLixImpl.UpdateCurrentAppConfiguration();

									return;
								}
								else
								{
									try
									{
										// Any exception from navigation is caught and ignored, and
										// execution continues to the base handler below.
										await Navigation.PushAsync(new AppTestModePage ());
									}
									catch (Exception) {
									}
								}
							}
						}
					}
				}

				// Reached for every other item, and for the version row after it opens the test
				// page or while its value is not true.
				base.Handle_ItemTapped (sender, e);
			}
		}

		/// <summary>
		/// The command parameter's string form is used as the settings key to look the item up.
		/// </summary>
		public override async void OnTapped(object s)
		{
			await HandleOnTapped (GetSettingsItem (s.ToString ()));
			
		}

		/// <summary>
		/// Does nothing for a null item or an unknown key. Value and Description are refreshed only
		/// when the dialog returns true.
		/// </summary>
		async System.Threading.Tasks.Task HandleOnTapped(SettingsItem settingsItem)
		{
			if (settingsItem != null) {
				if (settingsItem.Key.Equals (LannoLixImpl.ConfigPreferenceKey ("LanguageSelectedImageKey"))) {
					if (await GuideContentHelper.ShowAllContentLanguagesDialog ()) {
						var contentLanguageSymbol = GuideContentHelper.SetSymbolParameters(LannoLixImpl.ContentLanguage?.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;

						settingsItem.Value = string.IsNullOrWhiteSpace (contentLanguageSymbol) ? EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_LANGUAGE) : contentLanguageSymbol;
						// Unlike LanguageSettings, a missing language name leaves an empty
						// description here rather than the "change" label.
						settingsItem.Description = LannoLixImpl.ContentLanguage?.Name ?? string.Empty;
					}
				} else if (settingsItem.Key.Equals (LannoLixImpl.ConfigPreferenceKey ("AudienceSelectedImageKey"))) {
					if (await GuideContentHelper.ShowAllContentAudienceDialog ()) {
						var contentAudienceSymbol = GuideContentHelper.SetSymbolParameters(LannoLixImpl.ContentAudience?.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;

						// The same fallback as the language branch, using the embedded audience
						// icon when the symbol URL is blank.
						settingsItem.Value = string.IsNullOrWhiteSpace (contentAudienceSymbol) ? EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_AUDIENCE) : contentAudienceSymbol;
						settingsItem.Description = LannoLixImpl.ContentAudience?.Name ?? string.Empty;
					}
				} 
			}
		}
	}
}
