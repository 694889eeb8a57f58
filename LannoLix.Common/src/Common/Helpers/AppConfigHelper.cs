/*
 * Turns guide and app configuration data into the app's working configuration. The guide path
 * picks the content language, device language and audience, using values stored in Settings and
 * the current UI culture, then writes the results back to Settings and preloads their symbol
 * images. The API path maps an AppConfiguration into a RootConfiguration whose venue entries
 * inherit images and colours from the root, and picks localizations with the same locale matching
 * used for languages. Venue lookups and notification texts read LannoLixImpl.RootConfiguration, so
 * it must be set before they are used. A separate defaults pass fills in page titles, icons,
 * priorities, loading and error texts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Forum.Models.AppConfig;
using Forum.Models.Guide;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
    /// <summary>
    /// Must stay a static, non-nested, non-generic class, because GetSocialIconByType is an
    /// extension method.
    /// </summary>
    public static class AppConfigHelper
    {
        /// <summary>
        /// Sets LannoLixImpl.ContentLanguage and ContentAudience from the guide configuration and
        /// saved preferences, and stores the chosen ids back through Settings. It also records the
        /// device language, chosen only from languages that have ResX support. Throws when the
        /// configuration has no languages.
        /// </summary>
        internal static void SetLanguagesAndAudienceFromConfig(Forum.Models.Guide.Configuration guideClientConfiguration, System.Resources.ResourceManager rm)
        {
            // A null configuration or a null language list makes this lifted comparison false, so
            // both go to the branch that throws.
            if (guideClientConfiguration?.Languages?.Count() > 0)
            {
                
                // The current UI culture name is lowercased before it is wrapped, so later
                // comparisons work on lowercase text.
                var platformCulture = new PlatformCulture(System.Globalization.CultureInfo.CurrentUICulture.Name.ToLowerInvariant());

                // The preference key is scoped through ConfigPreferenceKey, so each configuration
                // keeps its own stored language id.
                var langId = Settings.GetGuideLanguageSelectedId(LannoLixImpl.ConfigPreferenceKey(Constants.LANGUAGE_SELECTED_ID_KEY));
                
                // When no id is stored, this assignment is skipped and ContentLanguage keeps
                // whatever value it already had. When a stored id is not in the list,
                // ContentLanguage becomes null and the culture-based choice below runs.
                if (langId.HasValue)
                {
                    LannoLixImpl.ContentLanguage = guideClientConfiguration.Languages?.FirstOrDefault(x => x.Id.Equals(langId));
                }

                if (LannoLixImpl.ContentLanguage == null)
                {
                    // With exactly one language, that language is used whatever the device culture
                    // is.
                    if (guideClientConfiguration.Languages.Count() == 1)
                    {
                        LannoLixImpl.ContentLanguage = guideClientConfiguration.Languages.FirstOrDefault();
                    }
                    else
                    {
                        // defaultToFirst is not passed here, so ContentLanguage stays null when
                        // neither the UI culture, the Norwegian fallbacks nor English match a
                        // configured language.
                        LannoLixImpl.ContentLanguage = GetIsoLanguageFromConfig(platformCulture, guideClientConfiguration.Languages);
                    }
                }

                // The chosen id is persisted even when it is null. A later start then finds no
                // stored id and chooses again.
                Settings.SetGuideLanguageSelectedId(LannoLixImpl.ConfigPreferenceKey(Constants.LANGUAGE_SELECTED_ID_KEY), LannoLixImpl.ContentLanguage?.Id);

                // Returns the full language list when no ResX culture matches, so nativeLanguage
                // is normally chosen from a non-empty set.
                var resSupportLanguages = FilterSupportedResXLanguages(rm, guideClientConfiguration.Languages);
                Language nativeLanguage;
                // The device language uses the same selection rule as the content language, but on
                // the resource-supported subset. It is stored separately, as both an id and an ISO
                // code.
                if (resSupportLanguages.Count() == 1)
                {
                    nativeLanguage = resSupportLanguages.FirstOrDefault();
                }
                else
                {
                    nativeLanguage = GetIsoLanguageFromConfig(platformCulture, resSupportLanguages);
                }

                Settings.DeviceLanguageSelectedId = nativeLanguage?.Id;
                Settings.DeviceLanguageSelectedIsoCode = nativeLanguage?.IsoCode;

            }
            else
            {

                // ContentLanguage is cleared before throwing, so later readers do not see a
                // language left over from an earlier configuration.
                LannoLixImpl.ContentLanguage = null;

                throw new Exception("Guide Configuration has no languages set, this is required, make sure web has content created for a langauge.");
            }

            // When Audiences is null, ContentAudience keeps its previous value, and that value is
            // still persisted below.
            if (guideClientConfiguration.Audiences != null)
            {
                // A single audience is always chosen. With several, only the stored audience id
                // can select one, so with no stored match the audience becomes null.
                if (guideClientConfiguration.Audiences.Count() == 1)
                    LannoLixImpl.ContentAudience = guideClientConfiguration.Audiences.FirstOrDefault();
                else
                    LannoLixImpl.ContentAudience = guideClientConfiguration.Audiences.FirstOrDefault(x => x.Id.Equals(Settings.GetGuideAudienceSelectedId(LannoLixImpl.ConfigPreferenceKey(Constants.AUDIENCE_SELECTED_ID_KEY))));
               
            }

            // The key is scoped like the language key, and a null audience id is also persisted.
            Settings.SetGuideAudienceSelectedId(LannoLixImpl.ConfigPreferenceKey(Constants.AUDIENCE_SELECTED_ID_KEY), LannoLixImpl.ContentAudience?.Id);

            // Each language symbol URL is handed to the image preloader with the short retry count
            // and the list-item icon size. Symbols may be null, in which case a null URL is
            // passed.
            foreach (var lang in guideClientConfiguration.Languages)
            {
                GuideContentHelper.PreLoadImagesFromUrl(lang.Symbol?.Url, Constants.FFIMAGE_LOAD_MAX_RETRY_SHORT, Constants.PARAM_LIST_ITEM_ICON_SIZE);
            }

            // Audiences are optional, so the preload is skipped when none are configured.
            if (guideClientConfiguration.Audiences != null)
            foreach (var aud in guideClientConfiguration.Audiences)
            {
                GuideContentHelper.PreLoadImagesFromUrl(aud.Symbol?.Url, Constants.FFIMAGE_LOAD_MAX_RETRY_SHORT, Constants.PARAM_LIST_ITEM_ICON_SIZE);
            }
        }

        #region LANGUAGE CALCULATION

        /// <summary>
        /// Retrieve the ISO Language from ForumGuide with closest match to specified PlatformCulture
        /// </summary>
        /// <param name="platformCulture"></param>
        /// <param name="forumGuideLanguages"></param>
        /// <returns></returns>
        private static Language GetIsoLanguageFromConfig(PlatformCulture platformCulture, IEnumerable<Language> forumGuideLanguages, bool defaultToFirst = false)
        {
            // Tries the culture itself first. Only when that fails does it walk the Norwegian
            // fallbacks, then English, then, if defaultToFirst is set, the first configured
            // language.
            var language = LanguagesContainsPlatformCulture(platformCulture, forumGuideLanguages);

            if (language == null)
            {
                // For a device language code of "nn", nb-NO is tried next. If that fails, no-NO is
                // tried with the locale-code check switched on, so a language that matches only on
                // locale code can also be accepted. The "nb" branch mirrors this with nn-NO.
                if (platformCulture.LanguageCode.Equals("nn"))
                {
                    language = LanguagesContainsPlatformCulture(new PlatformCulture("nb-NO"), forumGuideLanguages);
                    if (language == null)
                        language = LanguagesContainsPlatformCulture(new PlatformCulture("no-NO"), forumGuideLanguages, true);
                }
                else if (platformCulture.LanguageCode.Equals("nb"))
                {
                    language = LanguagesContainsPlatformCulture(new PlatformCulture("nn-NO"), forumGuideLanguages);
                    if (language == null)
                        language = LanguagesContainsPlatformCulture(new PlatformCulture("no-NO"), forumGuideLanguages, true);
                }
                else if (platformCulture.LanguageCode.Equals("no") || platformCulture.LocaleCode.Equals("no"))
                {
                    language = LanguagesContainsPlatformCulture(new PlatformCulture("nb-NO"), forumGuideLanguages);
                    if (language == null)
                        language = LanguagesContainsPlatformCulture(new PlatformCulture("nn-NO"), forumGuideLanguages);
                }
                
                // English runs after the Norwegian chain, so a Norwegian device prefers any
                // Norwegian variant over English.
                if (language == null)
                    language = LanguagesContainsPlatformCulture(new PlatformCulture("en"), forumGuideLanguages);

                // Without this flag the method can return null even when the list is non-empty.
                if (language == null && defaultToFirst)
                    language = forumGuideLanguages.FirstOrDefault();
            }

            return language;
        }

        /// <summary>
        /// Returns the first language, in list order, that matches in three passes: full platform
        /// string prefix, then language code prefix, then, only when includeLocaleCheck is set,
        /// locale code prefix. Matching uses StartsWith, so a query is accepted by any configured
        /// code that begins with it.
        /// </summary>
        private static Language LanguagesContainsPlatformCulture(PlatformCulture platformCulture, IEnumerable<Language> forumGuideLanguages, bool includeLocaleCheck = false)
        {
            // A blank query culture or a null list yields null instead of matching everything
            // through an empty prefix.
            if (String.IsNullOrWhiteSpace(platformCulture.PlatformString) || forumGuideLanguages == null)
                return null;

            // Both sides are lowercased, and each candidate's IsoCode is wrapped in a
            // PlatformCulture so it is compared in the same form as the query.
            var foundLanguage = forumGuideLanguages.FirstOrDefault(x => new PlatformCulture(x.IsoCode.ToLowerInvariant()).PlatformString.ToLowerInvariant().StartsWith(platformCulture.PlatformString.ToLowerInvariant()));

            // The language-code pass only runs when the query has a non-blank language code, since
            // an empty prefix would match the first entry.
            if (foundLanguage == null && !String.IsNullOrWhiteSpace(platformCulture.LanguageCode))
                foundLanguage = forumGuideLanguages.FirstOrDefault(x => new PlatformCulture(x.IsoCode.ToLowerInvariant()).LanguageCode.StartsWith(platformCulture.LanguageCode.ToLowerInvariant()));

            // The locale-code pass is opt-in, because matching on region alone can pick a language
            // different from the device's.
            if (foundLanguage == null && !String.IsNullOrWhiteSpace(platformCulture.LocaleCode) && includeLocaleCheck)
                foundLanguage = forumGuideLanguages.FirstOrDefault(x => new PlatformCulture(x.IsoCode.ToLowerInvariant()).LocaleCode.StartsWith(platformCulture.LocaleCode.ToLowerInvariant()));

            return foundLanguage;
        }

        #endregion

        /// <summary>
        /// Filters a collection of Forum Languages down to only include languages that have ResX files.
        /// This way we can ensure that we only display languages with resource support and not try to load
        /// embedded resources that have missing ISO ResX files
        /// </summary>
        /// <param name="rm"></param>
        /// <param name="forumGuideLanguages"></param>
        /// <returns></returns>
        public static IEnumerable<Language> FilterSupportedResXLanguages(System.Resources.ResourceManager rm, IEnumerable<Language> forumGuideLanguages)
        {
            // The result is built from the resource cultures reported by the platform, mapped onto
            // configured languages.
            var supportedLanguages = new List<Language>();
            if (rm != null)
            {
                try
                {
                    // The platform service is only asked when an app instance exists. Without one,
                    // culturesList is null and the full input list is returned at the end.
                    var culturesList = LannoLixImpl.AppInstance != null ? DependencyService.Get<ILocalize>().GetSupportedCulturesForResources(rm) : null;
                    if (culturesList != null && culturesList.Any())
                    {
                        foreach (var pc in culturesList)
                        {
                            if (String.IsNullOrWhiteSpace(pc.Name))
                                continue;

                            // Any of the three Norwegian resource cultures adds every configured
                            // Norwegian variant (nb-NO, nn-NO and no-NO). The Contains checks stop
                            // a second Norwegian resource culture from adding the same languages
                            // again.
                            if (pc.Name.ToLowerInvariant().Equals("nb") || pc.Name.ToLowerInvariant().Equals("nn") || pc.Name.ToLowerInvariant().Equals("no"))
                            {
                                // Norway languages support
                                var nbForumLanguage = LanguagesContainsPlatformCulture(new PlatformCulture("nb-NO"), forumGuideLanguages);
                                if (nbForumLanguage != null && !supportedLanguages.Contains(nbForumLanguage))
                                    supportedLanguages.Add(nbForumLanguage);

                                var nnForumLanguage = LanguagesContainsPlatformCulture(new PlatformCulture("nn-NO"), forumGuideLanguages);
                                if (nnForumLanguage != null && !supportedLanguages.Contains(nnForumLanguage))
                                    supportedLanguages.Add(nnForumLanguage);

                                var noForumLanguage = LanguagesContainsPlatformCulture(new PlatformCulture("no-NO"), forumGuideLanguages);
                                if (noForumLanguage != null && !supportedLanguages.Contains(noForumLanguage))
                                    supportedLanguages.Add(noForumLanguage);
                            }
                            else
                            {
                                // Other resource cultures are matched by their lowercased name,
                                // through the same prefix rules as the language selection.
                                var forumLanguage = LanguagesContainsPlatformCulture(new PlatformCulture(pc.Name.ToLowerInvariant()), forumGuideLanguages);
                                if (forumLanguage != null)
                                    supportedLanguages.Add(forumLanguage);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // On an exception the languages collected so far are returned as they are,
                    // possibly empty, without the fallback to the full input list.
                    return supportedLanguages;
                }
            }

            // An empty result falls back to the unfiltered input, so callers get every configured
            // language when no resources match. Example: with ResX cultures en and de, and
            // configured languages en-GB, de-DE and fr-FR, the result is en-GB and de-DE.
            return !supportedLanguages.Any() ? forumGuideLanguages : supportedLanguages;
        }

        #region FORUM GUIDE

        /// <summary>
        /// Path to json config in generic Resource folder, inside platform assembly
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetConfigJsonResourceFile(string fileName)
        {
            // Example: "app.json" becomes "Resources.app.json".
            return "Resources." + fileName;
        }

        /// <summary>
        /// Deserializes json as the specified type
        /// </summary>
        /// <param name="jsonData">Object as JObject, json string or already of the specified type</param>
        /// <param name="jsonSettings">Optional, set to specify serialize/deserialize settings, or pass null to use default json settings</param>
        /// <returns></returns>
        public static Object DeserializeConfigJsonData<T>(Object jsonData, Object jsonSettings = null)
        {
            // The return type is Object. Callers get null, the deserialized T, the input itself,
            // or a caught exception, and must check which one they received.
            if (jsonData == null)
            {
                return null;
            }

            // Input that is already a T is returned as the same instance, without a round trip
            // through JSON.
            if (jsonData is T)
            {
                return jsonData;
            }

            var data = jsonData;

            try
            {

                // A JObject is read with a plain JsonSerializer, so jsonSettings is not applied in
                // this branch.
                if (data is JObject)
                {
                    var serializer = new JsonSerializer();
                    return (T)serializer.Deserialize((data as JObject).CreateReader(), typeof(T));
                }

                if (data is String)
                {
                    JsonSerializerSettings settings = null;

                    // Only a JsonSerializerSettings instance is honoured. Any other object in
                    // jsonSettings falls through to the defaults below.
                    if (jsonSettings is JsonSerializerSettings)
                        settings = (JsonSerializerSettings)jsonSettings;

                    // The defaults turn off $type handling and add StringEnumConverter, so enum
                    // values written as their names in the JSON are parsed.
                    if (settings == null)
                        settings = new JsonSerializerSettings()
                        {
                            TypeNameHandling = TypeNameHandling.None,
                            Formatting = Formatting.Indented,
                            Converters = new List<JsonConverter>() { new StringEnumConverter() }
                        };

                    // A null result from JSON parsing, for example for the literal text null, is
                    // returned as null.
                    return JsonConvert.DeserializeObject<T>(data as String, settings);

                }
            }
            catch (Exception ex)
            {
                // Parse errors are not rethrown. The exception object itself is returned in place
                // of the data.
                return ex;
            }

            // Input that is neither a T, a JObject nor a string yields null.
            return null;
        }

        #endregion

        #region UPDATE CONFIG FROM API RESULT

        /// <summary>
        /// Maps an API AppConfiguration into a new RootConfiguration for the given locale. Returns
        /// null when the result or its AppOrganization is missing.
        /// </summary>
        public static RootConfiguration AppConfigurationFromAppConfigResult(string locale, AppConfiguration configurationResult)
        {
            var imatApp = configurationResult?.AppOrganization;

            if (imatApp == null)
                return null;

            RootConfiguration cfg = new RootConfiguration(locale);

            cfg.Version = configurationResult.Version;
            cfg.LastModified = configurationResult.LastModified;
            // Unset API values get fixed defaults: full screen on, a 1000 nearby distance
            // threshold, region identifier "Forum", an empty base URL and the built-in beacon
            // UUID.
            cfg.FullScreenApp = imatApp.FullScreenApp ?? true;

            cfg.NearbyVenueDistanceThreshold = imatApp.NearbyVenueDistanceThreshold ?? 1000d;
            cfg.RegionIdentifier = imatApp.RegionIdentifier ?? "Forum";
            cfg.BaseUrl = imatApp.BaseUrl ?? String.Empty;
            cfg.BeaconUUID = imatApp.BeaconUUID ?? Constants.FORUM_BEACON_REGION_UUID;

            // A blank icon falls back to the platform's bundled app icon, which venues may inherit
            // below.
            cfg.IconImage = !String.IsNullOrWhiteSpace(imatApp.IconImage) ? imatApp.IconImage : GetPlatformAppIcon();
            cfg.FeatureImage = imatApp.FeatureImage;
            cfg.LogoImage = imatApp.LogoImage;

            cfg.ColorAccent = imatApp.AccentColor;
            cfg.ColorNavigationBarTitle = imatApp.PageTitleColor;
            cfg.ColorPageBackground = imatApp.PageBackgroundColor;
            cfg.ColorPrimary = imatApp.PrimaryColor;
            cfg.ColorPrimaryDark = imatApp.PrimaryDarkColor;

            cfg.LoadStaticMenuItems = false;

            // Picks the localization closest to this configuration's locale. A single localization
            // is used whatever its locale, and with several the first is used when nothing
            // matches.
            cfg.Localization = (AppOrgLocalization)GetAppLocalization(new PlatformCulture(cfg.Locale), imatApp.Localizations, true);

            if (imatApp.VenueConfigurations != null && imatApp.VenueConfigurations.Any())
            {
                List<VenueConfiguration> venues = new List<VenueConfiguration>();

                // More than one venue marks an organization app, which changes how venue icons
                // inherit from the root.
                var isOrgApp = imatApp.VenueConfigurations.Count > 1;

                foreach (var vc in imatApp.VenueConfigurations)
                {
                    // Venue mapping reads the root's images, colours and locale, so those are set
                    // on cfg before this loop. Null venue entries map to null and are dropped.
                    var venue = VenueConfigurationFromVenueConfigResult(cfg, vc, isOrgApp);

                    if (venue != null)
                    {
                        venues.Add(venue);
                    }
                }

                cfg.VenueConfigurations = venues;
            }

            return cfg;
        }

        public static string GetPlatformAppIcon()
        {
            return Device.RuntimePlatform.Equals(Device.iOS) ? Constants.ICON_APP_IOS : Constants.ICON_APP_ANDROID;
        }

        /// <summary>
        /// Builds one VenueConfiguration from an API venue entry, inheriting from the root where
        /// the entry leaves values unset. Returns null when either input is null.
        /// </summary>
        private static VenueConfiguration VenueConfigurationFromVenueConfigResult(RootConfiguration appConfig, AppVenueConfiguration configResult, bool orgApp)
        {
            if (configResult == null || appConfig == null)
                return null;

            // In a single-venue app a missing venue icon inherits the root icon. In an
            // organization app the venue keeps only its own icon, which may be null. Blank guide
            // intro images get the bundled guide images.
            VenueConfiguration vCfg = new VenueConfiguration()
            {
                Id = configResult.Id ?? null,
                BeaconMajor = configResult.BeaconMajor ?? null,
            
                IconImage = !orgApp ? configResult.IconImage ?? appConfig.IconImage : configResult.IconImage,
                FeatureImage = configResult.FeatureImage ?? appConfig.FeatureImage,
                LogoImage = configResult.LogoImage ?? appConfig.LogoImage,
                GuideIntroFrontPageImage = !String.IsNullOrWhiteSpace(configResult.GuideIntroFrontPageImage) ? configResult.GuideIntroFrontPageImage : Constants.IMAGE_GUIDE_MAIN,
                GuideIntroDetailsPageImage = !String.IsNullOrWhiteSpace(configResult.GuideIntroDetailsPageImage) ? configResult.GuideIntroDetailsPageImage : Constants.IMAGE_GUIDE_DETAILS,

                ColorAccent = configResult.AccentColor ?? appConfig.ColorAccent,
                ColorNavigationBarTitle = configResult.PageTitleColor ?? appConfig.ColorNavigationBarTitle,
                ColorPageBackground = configResult.PageBackgroundColor ?? appConfig.ColorPageBackground,
                ColorPrimary = configResult.PrimaryColor ?? appConfig.ColorPrimary,
                ColorPrimaryDark = configResult.PrimaryDarkColor ?? appConfig.ColorPrimaryDark
            };

            // Each nullable API setting overrides a value only when present. Otherwise the value
            // VenueConfiguration already holds after construction is kept.
            vCfg.GeoLocationAccuracyInMeter = configResult.GeoLocationAccuracyInMeter ?? vCfg.GeoLocationAccuracyInMeter;
            vCfg.GeoLocationMaxDistanceInMeter = configResult.GeoLocationMaxDistanceInMeter ?? vCfg.GeoLocationMaxDistanceInMeter;
            vCfg.GeoLocationZoomDistanceInMeter = configResult.GeoLocationZoomDistanceInMeter ?? vCfg.GeoLocationZoomDistanceInMeter;

            vCfg.FollowUser = configResult.FollowUser ?? vCfg.FollowUser;
            vCfg.AlwaysAllowContent = configResult.AlwaysAllowContent ?? vCfg.AlwaysAllowContent;
            // Venues always load the static menu items, while the root configuration has them
            // turned off.
            vCfg.LoadStaticMenuItems = true;

            vCfg.Latitude = configResult.Latitude ?? vCfg.Latitude;
            vCfg.Longitude = configResult.Longitude ?? vCfg.Longitude;
            vCfg.NearbyVenueDistanceThreshold = configResult.NearbyVenueDistanceThreshold ?? vCfg.NearbyVenueDistanceThreshold;

            vCfg.GuideUseCardLayout = configResult.GuideUseCardLayout ?? vCfg.GuideUseCardLayout;
            vCfg.GuideShowDarkTheme = configResult.GuideShowDarkTheme ?? vCfg.GuideShowDarkTheme;
            vCfg.GuideHidePageTitleBar = configResult.GuideHidePageTitleBar ?? vCfg.GuideHidePageTitleBar;
            vCfg.GuideShowOnboarding = configResult.GuideShowOnboarding ?? vCfg.GuideShowOnboarding;
            vCfg.GuideShowModalDetailsPage = configResult.GuideShowModalDetailsPage ?? vCfg.GuideShowModalDetailsPage;

            vCfg.SettingsShowGuideHideTitlebarOption = configResult.SettingsShowGuideHideTitlebarOption ?? vCfg.SettingsShowGuideHideTitlebarOption;
            vCfg.SettingsShowGuideOnboardingOption = configResult.SettingsShowGuideOnboardingOption ?? vCfg.SettingsShowGuideOnboardingOption;
            vCfg.SettingsShowGuideUseCardLayoutOption = configResult.SettingsShowGuideUseCardLayoutOption ?? vCfg.SettingsShowGuideUseCardLayoutOption;
            vCfg.SettingsShowGuideUseDarkThemeOption = configResult.SettingsShowGuideUseDarkThemeOption ?? vCfg.SettingsShowGuideUseDarkThemeOption;

            vCfg.GuideShowCarouselExplorePage = configResult.GuideShowCarouselExplorePage ?? vCfg.GuideShowCarouselExplorePage;

            vCfg.GuideShowExhibitionsAction = configResult.GuideShowExhibitionsAction ?? vCfg.GuideShowExhibitionsAction;
            vCfg.GuideShowInfoAction = configResult.GuideShowInfoAction ?? vCfg.GuideShowInfoAction;
            vCfg.GuideShowMapAction = configResult.GuideShowMapAction ?? vCfg.GuideShowMapAction;

            // The venue localization is chosen with the root's locale, so root and venues resolve
            // to the same language whenever they can.
            vCfg.Localization = (AppVenueLocalization)GetAppLocalization(new PlatformCulture(appConfig.Locale), configResult.Localizations, true);

            return vCfg;
        }

        /// <summary>
        /// Uses the same fallback order as GetIsoLanguageFromConfig (culture, Norwegian variants,
        /// English, optionally first), but over localizations and their LocaleCode.
        /// </summary>
        public static Localization GetAppLocalization(PlatformCulture platformCulture, IEnumerable<Localization> localizations, bool defaultToFirst = false)
        {
            if (localizations == null)
                return null;

            // With defaultToFirst, a single localization is returned before any locale comparison.
            // So a one-language app shows that language on every device.
            if (localizations?.Count() == 1 && defaultToFirst)
                return localizations?.First();

            var locale = LocalizationContainsPlatformCulture(platformCulture, localizations);

            // Example: for a device language code "nb" with localizations en-US and nn-NO, the
            // direct match fails, nn-NO is tried next and is returned.
            if (locale == null)
            {
                if (platformCulture.LanguageCode.Equals("nn"))
                {
                    locale = LocalizationContainsPlatformCulture(new PlatformCulture("nb-NO"), localizations);
                    if (locale == null)
                        locale = LocalizationContainsPlatformCulture(new PlatformCulture("no-NO"), localizations, true);
                }
                else if (platformCulture.LanguageCode.Equals("nb"))
                {
                    locale = LocalizationContainsPlatformCulture(new PlatformCulture("nn-NO"), localizations);
                    if (locale == null)
                        locale = LocalizationContainsPlatformCulture(new PlatformCulture("no-NO"), localizations, true);
                }
                else if (platformCulture.LanguageCode.Equals("no") || platformCulture.LocaleCode.Equals("no"))
                {
                    locale = LocalizationContainsPlatformCulture(new PlatformCulture("nb-NO"), localizations);
                    if (locale == null)
                        locale = LocalizationContainsPlatformCulture(new PlatformCulture("nn-NO"), localizations);
                }

                if (locale == null)
                    locale = LocalizationContainsPlatformCulture(new PlatformCulture("en"), localizations);

                // Without defaultToFirst, a list with no culture, Norwegian or English match
                // yields null.
                if (locale == null && defaultToFirst)
                    locale = localizations?.FirstOrDefault();
            }

            return locale;
        }

        /// <summary>
        /// Matches localizations in three passes, like LanguagesContainsPlatformCulture: platform
        /// string prefix, language code prefix, and locale code prefix when includeLocaleCheck is
        /// set. The first entry in list order wins.
        /// </summary>
        private static Localization LocalizationContainsPlatformCulture(PlatformCulture platformCulture, IEnumerable<Localization> localizations, bool includeLocaleCheck = false)
        {
            if (localizations == null)
                return null;

            if (String.IsNullOrWhiteSpace(platformCulture.PlatformString))
                return null;

            // Each candidate's LocaleCode is lowercased and wrapped so it compares in the same
            // form as the query.
            var foundLocale = localizations.FirstOrDefault(x => new PlatformCulture(x.LocaleCode.ToLowerInvariant()).PlatformString.ToLowerInvariant().StartsWith(platformCulture.PlatformString.ToLowerInvariant()));

            if (foundLocale == null && !String.IsNullOrWhiteSpace(platformCulture.LanguageCode))
                foundLocale = localizations.FirstOrDefault(x => new PlatformCulture(x.LocaleCode.ToLowerInvariant()).LanguageCode.StartsWith(platformCulture.LanguageCode.ToLowerInvariant()));

            if (foundLocale == null && !String.IsNullOrWhiteSpace(platformCulture.LocaleCode) && includeLocaleCheck)
                foundLocale = localizations.FirstOrDefault(x => new PlatformCulture(x.LocaleCode.ToLowerInvariant()).LocaleCode.StartsWith(platformCulture.LocaleCode.ToLowerInvariant()));

            return foundLocale;
        }

        /// <summary>
        /// Retrieves the VenueConfiguration specified by the venue id number, null if none found
        /// 
        /// NOTE: Special case added, if count returns 1 we assume there is only one venue config in AppConfig, then we
        /// dont need to check for matching ids
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static VenueConfiguration GetVenueConfigFromVenueId(int? id)
        {
            // With exactly one venue configured, that venue is returned for any id, including null
            // or zero.
            if (LannoLixImpl.RootConfiguration?.VenueConfigurations?.Count == 1)
            {
                return LannoLixImpl.RootConfiguration?.VenueConfigurations?.FirstOrDefault();
            }

            // A null id converts to 0 here, and 0 returns null.
            short venueId = Convert.ToInt16(id);
            if (venueId == 0)
            {
                return null;
            }

            // Venue ids are compared after the same Int16 conversion, so a venue with a null Id
            // becomes 0 and never matches, because zero queries have already returned.
            return LannoLixImpl.RootConfiguration?.VenueConfigurations?.FirstOrDefault(x => Convert.ToInt16(x.Id) == venueId);
        }
        
        /// <summary>
        /// Retrieves the VenueConfiguration specified by the venue beacon major number, null if none found
        /// 
        /// NOTE: Special case added, if count returns 1 we assume there is only one venue config in AppConfig, then we
        /// dont need to check for matching beacon majors
        /// </summary>
        /// <param name="major"></param>
        /// <returns></returns>
        public static VenueConfiguration GetVenueConfigFromVenueMajor(int? major)
        {
            // Same rules as the id lookup: a single venue matches any major, a null or zero major
            // yields null, and the full unsigned 16-bit major range is accepted.
            if (LannoLixImpl.RootConfiguration?.VenueConfigurations?.Count == 1)
            {
                return LannoLixImpl.RootConfiguration?.VenueConfigurations?.FirstOrDefault();
            }

            // The beacon major is compared as Int32, unlike the Int16 conversion used for venue
            // ids.
            int venueBeaconMajor = Convert.ToInt32(major);
            if (venueBeaconMajor == 0)
            {
                return null;
            }

            // A venue whose BeaconMajor is null converts to 0 and is never returned by a major
            // lookup.
            return LannoLixImpl.RootConfiguration?.VenueConfigurations?.FirstOrDefault(x => Convert.ToInt32(x.BeaconMajor) == venueBeaconMajor);
        }

        /// <summary>
        /// Returns a title and message pair for a venue enter or exit notification. Root
        /// localization texts are used unless the venue found for venueId supplies non-blank ones,
        /// and the venue name, or else the root name, is substituted for {0}.
        /// </summary>
        public static Tuple<string, string> GetConfigNotificationTextsFromVenueId(RootConfiguration rootConfig, bool isEntering, int? venueId = null)
        {
            var name = rootConfig?.Localization?.Name;
            var title = isEntering ? rootConfig?.Localization?.EnterTitle : rootConfig?.Localization?.ExitTitle;
            var message = isEntering ? rootConfig?.Localization?.EnterMessage : rootConfig?.Localization?.ExitMessage;

            // With a single configured venue, the lookup returns it even when venueId is null, so
            // its texts take precedence.
            var venueCfg = AppConfigHelper.GetVenueConfigFromVenueId(venueId);

            if (venueCfg != null)
            {
                // A venue without a localization yields a null name here.
                name = venueCfg?.Localization?.Name;

                // Titles and messages are overridden one by one, so a venue can replace just the
                // title and keep the root message.
                if (isEntering)
                {
                    if (!string.IsNullOrWhiteSpace(venueCfg.Localization?.EnterTitle))
                    {
                        title = venueCfg.Localization.EnterTitle;
                    }
                    if (!string.IsNullOrWhiteSpace(venueCfg.Localization?.EnterMessage))
                    {
                        message = venueCfg.Localization.EnterMessage;
                    }
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(venueCfg.Localization?.ExitTitle))
                    {
                        title = venueCfg.Localization.ExitTitle;
                    }
                    if (!string.IsNullOrWhiteSpace(venueCfg.Localization?.ExitMessage))
                    {
                        message = venueCfg?.Localization?.ExitMessage;
                    }
                }
            }

            // Formatting runs last, so venue-specific texts and the final name are substituted
            // together.
            title = ValidateAndFormatNotificationText(title, name);
            message = ValidateAndFormatNotificationText(message, name);

            return Tuple.Create(title, message);
        }

        /// <summary>
        /// Returns an empty string for blank text. Otherwise underscores become spaces in both text
        /// and name, and {0} is replaced by the name. Example: text "Leaving_{0}" with name
        /// "Old_Town" gives "Leaving Old Town".
        /// </summary>
        public static string ValidateAndFormatNotificationText(string text, string name = "")
        {
            if (String.IsNullOrWhiteSpace(text))
                return String.Empty;


            // Underscores in the text are replaced before formatting, so underscores brought in by
            // the name are handled separately below.
            if (text.Contains("_"))
                text = text.Replace("_", " ");

            if (String.IsNullOrWhiteSpace(name))
                name = String.Empty;

            // A blank name is turned into an empty string first, so this Contains call never sees
            // null.
            if (name.Contains("_"))
                name = name.Replace("_", " ");

            // String.Format only runs when the placeholder is present. Text without {0} is
            // returned with just the underscore changes.
            if (text.Contains("{0}"))
                text = String.Format(text, name);

            return text;
        }

        #endregion

        #region UPDATE CONFIG DEFAULTS

        /// <summary>
        /// Fills in page defaults on the configuration's localization in place and returns the same
        /// config. A null config or a null localization leaves everything unchanged.
        /// </summary>
        public static BaseConfig UpdateConfigurationDefaults(BaseConfig config)
        {
            var localization = config?.Localization;
            if (localization != null)
            {
                // Root configurations get a main menu page and the venues page. The type checks
                // pair each configuration type with its own localization type.
                if (config is RootConfiguration && localization is AppOrgLocalization cfg)
                {
                    cfg.MainMenuPage = SetMainMenuPageConfigDefaultValues(config, cfg.MainMenuPage);

                    cfg.VenuesPage = SetDefaultValuesFromPageContentType(cfg.VenuesPage, PageContentType.Venues, true, true);
                } 
                
                // Venue configurations get a main menu page plus guides, exhibitions, games and
                // nearby pages.
                if (config is VenueConfiguration configVenue && localization is AppVenueLocalization loco)
                { 
                    loco.MainMenuPage = SetMainMenuPageConfigDefaultValues(config, loco.MainMenuPage);

                    loco.GuidesPage = SetDefaultValuesFromPageContentType(loco.GuidesPage, PageContentType.Guide, true, true);
                    loco.ExhibitionsPage = SetDefaultValuesFromPageContentType(loco.ExhibitionsPage, PageContentType.Exhibitions, true, true);
                    // The games page is the only one passed allowNull false, so it is always
                    // created, even when the configuration has none.
                    loco.GamesPage = SetDefaultValuesFromPageContentType(loco.GamesPage, PageContentType.Game, true, false);
                    loco.NearbyDisplayPage = SetDefaultValuesFromPageContentType(loco.NearbyDisplayPage, PageContentType.Nearby, true, true);
                }

                // Feed lists are replaced by new arrays in which each entry has its defaults
                // filled.
                localization.RssFeedPages = SetDefaultValuesFromPagesContentType(localization.RssFeedPages, PageContentType.Feed, true);
                localization.TwitterFeedPages = SetDefaultValuesFromPagesContentType(localization.TwitterFeedPages, PageContentType.TwitterFeed, true);
                localization.PodcastFeedPages = SetDefaultValuesFromPagesContentType(localization.PodcastFeedPages, PageContentType.Podcast, true);

                localization.IntroPage = SetDefaultValuesFromPageContentType(localization.IntroPage, PageContentType.Intro, true, true);

                // The about page is the only shared page whose info texts are not shortened.
                localization.AboutPage = SetDefaultValuesFromPageContentType(localization.AboutPage, PageContentType.About, false, true);
                localization.SettingsPage = SetDefaultValuesFromPageContentType(localization.SettingsPage, PageContentType.Settings, true, true);
            }


            return config;
        }
        
        /// <summary>
        /// Returns null for a null list, otherwise a new array. The flag goes in as the third
        /// argument, shortenInfoTexts. The inner allowNull keeps its default, so null entries stay
        /// null.
        /// </summary>
        public static IList<PageConfig> SetDefaultValuesFromPagesContentType(IList<PageConfig> pageConfigs, PageContentType type, bool allowNull = true)
        {
            if (pageConfigs == null)
                return null;

            return pageConfigs.Select(feed => SetDefaultValuesFromPageContentType(feed, type, allowNull)).ToArray();
        }

        /// <summary>
        /// Creates the main menu page when it is missing, and fills each blank field from the
        /// configuration: its localized name, icon and logo images, and formatted loading and error
        /// texts.
        /// </summary>
        public static PageConfig SetMainMenuPageConfigDefaultValues(BaseConfig config, PageConfig menuPageInfo)
        {
            if (menuPageInfo == null)
                menuPageInfo = new PageConfig();

            // The title is set before the loading and error texts, because both are formatted with
            // it.
            if (String.IsNullOrWhiteSpace(menuPageInfo.PageTitle))
                menuPageInfo.PageTitle = config?.Localization?.Name;

            if (String.IsNullOrWhiteSpace(menuPageInfo.PageInfoIcon))
                menuPageInfo.PageInfoIcon = config?.IconImage ?? String.Empty;

            if (String.IsNullOrWhiteSpace(menuPageInfo.PageInfoLogo))
                menuPageInfo.PageInfoLogo = config?.LogoImage ?? String.Empty;

            // The loading message puts the page title together with "..." through the shared text
            // helper.
            if (String.IsNullOrWhiteSpace(menuPageInfo.PageLoadingMessage))
                menuPageInfo.PageLoadingMessage = TextHelper.FormatText(TextRes.Page_Loading, menuPageInfo.PageTitle, "...", true);

            if (String.IsNullOrWhiteSpace(menuPageInfo.PageErrorTitle))
                menuPageInfo.PageErrorTitle = TextRes.Dialog_Error_TITLE;

            if (String.IsNullOrWhiteSpace(menuPageInfo.PageErrorMessage))
                menuPageInfo.PageErrorMessage = TextHelper.FormatText(TextRes.Page_Error_Message, menuPageInfo.PageTitle, "", true);
                
            return menuPageInfo;
        }

        /// <summary>
        /// Completes one page configuration for a content type. A missing page stays null when
        /// allowNull is set, and is created otherwise. Menu defaults come from the type, and the
        /// page texts come from the menu item.
        /// </summary>
        public static PageConfig SetDefaultValuesFromPageContentType(PageConfig pageConfig, PageContentType type, bool shortenInfoTexts = true, bool allowNull = true)
        {

            // Only a missing page is created. An existing page keeps every value it already has,
            // except the fields filled or trimmed below.
            if (pageConfig == null)
            {
                if (allowNull)
                {
                    return null;
                }
                
                pageConfig = new PageConfig();
            }

            // A missing menu item gets title, icon and priority from the content type all at once.
            if (pageConfig.MenuItemConfig == null)
            {
                pageConfig.MenuItemConfig = new MenuItemConfig()
                {
                    Title = GetDefaultPageTitle(type),
                    Icon = GetDefaultPageIcon(type),
                    Priority = GetDefaultMenuItemPriority(type)
                };
            }
            else
            {
                // The title is replaced only when it is null, so an empty title set on purpose is
                // kept. The icon, by contrast, is replaced when blank.
                if(pageConfig.MenuItemConfig.Title == null)
                    pageConfig.MenuItemConfig.Title = GetDefaultPageTitle(type);

                // The icon is replaced when it is null, empty or whitespace.
                if (String.IsNullOrWhiteSpace(pageConfig.MenuItemConfig.Icon))
                    pageConfig.MenuItemConfig.Icon = GetDefaultPageIcon(type);

                if (!pageConfig.MenuItemConfig.Priority.HasValue)
                    pageConfig.MenuItemConfig.Priority = GetDefaultMenuItemPriority(type);
            }

            // The menu title is trimmed before it is copied into the page texts, so those copies
            // carry no stray whitespace.
            if (pageConfig.MenuItemConfig.Title != null)
                pageConfig.MenuItemConfig.Title = pageConfig.MenuItemConfig.Title.Trim();

            // A null page title copies the menu title. An existing one is trimmed instead, and an
            // empty one stays empty.
            if (pageConfig.PageTitle == null)
                pageConfig.PageTitle = pageConfig.MenuItemConfig.Title;
            else
                pageConfig.PageTitle = pageConfig.PageTitle.Trim();

            if (pageConfig.PageInfoTitle == null)
                pageConfig.PageInfoTitle = pageConfig.MenuItemConfig.Title;

            // The menu icon is used as the info icon only when the page has neither a description
            // nor an icon of its own.
            if (String.IsNullOrWhiteSpace(pageConfig.PageInfoDescription) && String.IsNullOrWhiteSpace(pageConfig.PageInfoIcon))
                pageConfig.PageInfoIcon = pageConfig.MenuItemConfig.Icon;

            // Loading and error texts are formatted with the menu title, so they must be set after
            // the title is final.
            pageConfig = SetDefaultPageConfigLoadingAndErrorTexts(pageConfig);

            pageConfig = SetDefaultPageConfigBackgroundColor(pageConfig, type);

            // Shortening runs last, so it also covers texts copied in from the menu item.
            if ((shortenInfoTexts))
                pageConfig = ShortenPageInfoTexts(pageConfig);

            return pageConfig;
        }

        /// <summary>
        /// Shortens the three info texts through TextHelper.ShortenText, passing 30, 60 and 250 for
        /// title, subtitle and description. A null page is returned as is.
        /// </summary>
        public static PageConfig ShortenPageInfoTexts(PageConfig pageConfig)
        {
            if (pageConfig != null)
            {
                pageConfig.PageInfoTitle = TextHelper.ShortenText(pageConfig.PageInfoTitle, 30, 30, true);
                pageConfig.PageInfoSubtitle = TextHelper.ShortenText(pageConfig.PageInfoSubtitle, 60, 30, true);
                pageConfig.PageInfoDescription = TextHelper.ShortenText(pageConfig.PageInfoDescription, 250, 30, true);
            }
            return pageConfig;
        }

        /// <summary>
        /// Builds a page configuration for an exhibition, with texts from the exhibition and the
        /// rest from the parent page. Parent must not be null, because its loading, error and
        /// colour values are read directly.
        /// </summary>
        public static PageConfig CreateExhibitionPageConfig(Exhibition exh, PageConfig parent, bool root = false)
        {
            // A root page, or an exhibition without a short title, takes the parent's page title,
            // then the parent's menu title, then an empty string. Otherwise the short title is
            // used.
            var title = (String.IsNullOrWhiteSpace(exh?.ShortTitle) || root)
                ? (String.IsNullOrWhiteSpace(parent?.PageTitle) ? parent?.MenuItemConfig?.Title ?? String.Empty : parent.PageTitle)
                : exh?.ShortTitle;

            // Without a long title, the short title becomes the info title only when it is not
            // already the page title. Example: ShortTitle "Birds", not root: title "Birds", info
            // title empty. As root with parent title "Exhibitions": info title "Birds".
            var infoTitle = String.IsNullOrWhiteSpace(exh?.LongTitle) ? (title.Equals(exh?.ShortTitle) ? String.Empty : exh?.ShortTitle) : exh?.LongTitle;
            var infoDescription = exh?.Description;
            // A root page with no info title and no description borrows both from the parent.
            if (root && String.IsNullOrWhiteSpace(infoTitle) && String.IsNullOrWhiteSpace(infoDescription))
            {
                infoTitle = parent.PageInfoTitle;
                infoDescription = parent.PageInfoDescription;
            }

            // The exhibition's symbol is used as hero image. Without one, only a root page falls
            // back to the parent's hero image.
            var heroImage = String.IsNullOrWhiteSpace(exh?.Symbol?.Url) ? (root ? parent.PageInfoHeroImage : null) : exh?.Symbol?.Url;
            
            // The loading and error texts and the info colour come from the parent unchanged, and
            // are not reformatted for the exhibition.
            var c = new PageConfig()
            {
                PageTitle = title,
                PageInfoTitle = TextHelper.ShortenText(infoTitle, 60, 30, false),
                PageInfoDescription = TextHelper.ShortenText(infoDescription, 250, 30, false),
                PageInfoHeroImage = heroImage,

                PageLoadingMessage = parent.PageLoadingMessage,
                PageErrorTitle = parent.PageErrorTitle,
                PageErrorMessage = parent.PageErrorMessage,
                PageInfoColor = parent.PageInfoColor
            };

            return c;
        }

        /// <summary>
        /// Fills only blank loading and error fields, so configured texts always win. A null page
        /// is returned unchanged.
        /// </summary>
        public static PageConfig SetDefaultPageConfigLoadingAndErrorTexts(PageConfig pageConfig)
        {
            if (pageConfig == null)
                return pageConfig;

            // The defaults use the menu item title, which may be null when this is called on a
            // page whose menu item has not been filled.
            var loading = TextHelper.FormatText(TextRes.Page_Loading, pageConfig.MenuItemConfig?.Title, "...", true);
            var errorTitle = TextRes.Dialog_Error_TITLE;
            var errorMessage = TextHelper.FormatText(TextRes.Page_Error_Message, pageConfig.MenuItemConfig?.Title, "", true);

            if (String.IsNullOrWhiteSpace(pageConfig.PageLoadingMessage))
                pageConfig.PageLoadingMessage = loading;

            if (String.IsNullOrWhiteSpace(pageConfig.PageErrorTitle))
                pageConfig.PageErrorTitle = errorTitle;

            if (String.IsNullOrWhiteSpace(pageConfig.PageErrorMessage))
                pageConfig.PageErrorMessage = errorMessage;

            return pageConfig;
        }

        /// <summary>
        /// Feed and web page types always get a white background, replacing any configured colour.
        /// Other types are left unchanged, as is a null page.
        /// </summary>
        public static PageConfig SetDefaultPageConfigBackgroundColor(PageConfig pageConfig, PageContentType type)
        {
            if (pageConfig == null)
                return pageConfig;

            switch (type)
            {
                case PageContentType.Feed:
                case PageContentType.TwitterFeed:
                case PageContentType.Podcast:
                case PageContentType.Html:
                case PageContentType.Url:
                    pageConfig.PageBackgroundColor = "#FFFFFF";
                    break;
            }

            return pageConfig;
        }

        /// <summary>
        /// Content pages rank high, feed and web pages medium, and the about, settings and intro
        /// pages low. Unknown types also rank low.
        /// </summary>
        public static MenuItemPriority GetDefaultMenuItemPriority(PageContentType type)
        {
            switch (type)
            {
                case PageContentType.Guide:
                case PageContentType.Nearby:
                case PageContentType.Exhibitions:
                case PageContentType.Venues:
                case PageContentType.Game:
                    return MenuItemPriority.High;
                case PageContentType.Feed:
                case PageContentType.TwitterFeed:
                case PageContentType.Podcast:
                case PageContentType.Html:
                case PageContentType.Url:
                    return MenuItemPriority.Medium;
                case PageContentType.About:
                case PageContentType.Settings:
                case PageContentType.Intro:
                default:
                    return MenuItemPriority.Low;
            }
        }

        /// <summary>
        /// Maps each content type to a bundled icon path. Unknown types share the round info icon
        /// with About.
        /// </summary>
        public static string GetDefaultPageIcon(PageContentType type)
        {
            switch (type)
            {
                // Guide pages use the nearby icon, while Nearby pages use the nearby-point icon.
                case PageContentType.Guide:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_NEARBY);

                case PageContentType.About:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_INFO_ROUND);

                case PageContentType.Feed:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_FEED_RSS);

                case PageContentType.TwitterFeed:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_FEED_TWEETS);

                case PageContentType.Nearby:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_NEARBY_POINT);

                case PageContentType.Exhibitions:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_EXHIBITIONS);

                case PageContentType.Podcast:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_FEED_PODCAST);

                case PageContentType.Settings:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_SETTINGS);

                case PageContentType.Html:
                case PageContentType.Url:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_HTML);

                case PageContentType.Intro:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_CAROUSEL);

                case PageContentType.Venues:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_VENUES);

                case PageContentType.Game:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_GAMES);

                default:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_INFO_ROUND);
            }
        }

        /// <summary>
        /// Returns the localized default title for a content type. Html and Url share the info
        /// title.
        /// </summary>
        public static string GetDefaultPageTitle(PageContentType type)
        {
            switch (type)
            {
                case PageContentType.Guide:
                    return TextRes.Page_Title_Guides;

                case PageContentType.About:
                    return TextRes.Page_Title_About;

                case PageContentType.Feed:
                    return TextRes.Page_Title_Rss_Feed;

                case PageContentType.TwitterFeed:
                    return TextRes.Page_Title_Twitter_Feed;

                case PageContentType.Nearby:
                    return TextRes.Page_Title_Nearby_Displays;

                case PageContentType.Exhibitions:
                    return TextRes.Page_Title_Exhibitions;

                case PageContentType.Podcast:
                    return TextRes.Page_Title_Podcast_Feed;

                case PageContentType.Settings:
                    return TextRes.Page_Title_Settings;

                case PageContentType.Intro:
                    return TextRes.Page_Title_Intro;

                case PageContentType.Venues:
                    return TextRes.Page_Title_Venues;

                case PageContentType.Game:
                    return TextRes.Page_Title_Games;

                case PageContentType.Html:
                case PageContentType.Url:
                    return TextRes.Page_Title_Info;

                default:
                    // Unknown types fall back to the current app configuration's localized name,
                    // or to an empty string when there is none.
                    return LannoLixImpl.CurrentAppConfig?.Localization?.Name ?? String.Empty;
            }
        }

        #endregion

        #region CONSTANTS AND ENUM SETTINGS
        /// <summary>
        /// Extension method mapping each social site type to its bundled icon path. Unknown types
        /// get the round info icon.
        /// </summary>
        public static string GetSocialIconByType(this SocialSiteType socialSiteType)
        {
            switch (socialSiteType)
            {
                case SocialSiteType.Facebook:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_SOCIAL_FACEBOOK);

                case SocialSiteType.Flickr:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_SOCIAL_FLICKR);

                case SocialSiteType.Instagram:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_SOCIAL_INSTAGRAM);

                case SocialSiteType.LinkedIn:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_SOCIAL_LINKEDIN);

                case SocialSiteType.Pinterest:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_SOCIAL_PINTEREST);

                case SocialSiteType.Twitter:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_SOCIAL_TWITTER);

                case SocialSiteType.YouTube:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_SOCIAL_YOUTUBE);

                default:
                    return EmbeddedResources.GetEmbeddedImagePath(EmbeddedResources.SHARED_ICON_INFO_ROUND);
            }
        }
        #endregion
    }
}
