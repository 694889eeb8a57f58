/*
 * Turns admin-side customer, venue and app models into the app configuration model, and checks and
 * fills them in first. The validators patch gaps in place and report problems through the Feedback
 * callbacks. Missing colours come from the customer, and missing localization fields come from the
 * default locale. Norwegian nn/nb localizations are mirrored so both exist. Merge overlays one
 * app's intro settings onto a master configuration's matching locale. CreateAppConfiguration then
 * builds the organization and one entry per venue, passing every image URL through the GetPath
 * delegate and resolving page colour keywords against the customer palette. Clone, a JSON round
 * trip, supplies the deep copies used throughout.
 */
using System;
using System.Linq;
using System.Resources;
using System.Collections.Generic;
using System.IO;
using Forum.Admin.Models;
using Forum.Models.AppConfig;
using Newtonsoft.Json;

namespace Forum.Models
{
	public static class Convert
	{
		#region Validation

		/// <summary>
		/// Fills and normalizes the venue's colours in place and returns false only when the
		/// explore/map flags are both unset. The error callback may be null and is then skipped.
		/// </summary>
		public static bool ValidateVenue(Admin.Models.Customer customer, Admin.Models.Venue venue, Feedback error, Feedback warn)
		{
			// Each unset venue colour is taken from the customer, so the prefixing below runs on
			// the inherited value too.
			if (venue.ColourPrimary == null)
				venue.ColourPrimary = customer.ColourPrimary;
			if (venue.ColourPrimaryDark == null)
				venue.ColourPrimaryDark = customer.ColourPrimaryDark;
			if (venue.ColourAccent == null)
				venue.ColourAccent = customer.ColourAccent;
			if (venue.ColourWindowBackground == null)
				venue.ColourWindowBackground = customer.ColourWindowBackground;
			if (venue.ColourMenuBackground == null)
				venue.ColourMenuBackground = customer.ColourMenuBackground;
			if (venue.ColourMenuFooter == null)
				venue.ColourMenuFooter = customer.ColourMenuFooter;


			// Primary, dark primary and accent always get a leading "#", e.g. "1A2B3C" becomes
			// "#1A2B3C". A value that already starts with "#" is left alone.
			if (!venue.ColourPrimary.StartsWith("#"))
				venue.ColourPrimary = "#" + venue.ColourPrimary;
			if (!venue.ColourPrimaryDark.StartsWith("#"))
				venue.ColourPrimaryDark = "#" + venue.ColourPrimaryDark;
			if (!venue.ColourAccent.StartsWith("#"))
				venue.ColourAccent = "#" + venue.ColourAccent;

			// The three background colours may stay empty, so "#" is added only to a non-empty
			// value that lacks it. An empty string stays empty rather than becoming "#".
			if (!IsEmpty(venue.ColourWindowBackground) && !venue.ColourWindowBackground.StartsWith("#"))
				venue.ColourWindowBackground = "#" + venue.ColourWindowBackground;
			if (!IsEmpty(venue.ColourMenuBackground) && !venue.ColourMenuBackground.StartsWith("#"))
				venue.ColourMenuBackground = "#" + venue.ColourMenuBackground;
			if (!IsEmpty(venue.ColourMenuFooter) && !venue.ColourMenuFooter.StartsWith("#"))
				venue.ColourMenuFooter = "#" + venue.ColourMenuFooter;

			// One of the two flags is enough; only both being null fails the venue.
			if (!venue.ShowExplorePage.HasValue && !venue.ShowMapPage.HasValue)
			{
				error?.Invoke("Venue " + venue.Name + " has no value for ShowExplorePage and ShowMapPage.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Fills gaps in app and venue localizations from the default locale, mutating the models
		/// in place. Returns false at the first missing default and reports the reason through
		/// error.
		/// </summary>
		public static bool ValidateLocalizations(Admin.Models.Customer customer, Admin.Models.AppConfiguration app, Feedback error, Feedback warn)
		{
			// The match is case-insensitive via AreLocalesEqual, so "en-GB" matches a
			// DefaultLocale of "en-gb".
			var @default = app.Localizations.FirstOrDefault(l => IsDefaultLocale (app, l.Locale));
			if (@default == null)
			{
				// With several locales and no match there is no safe way to choose a default, so
				// validation stops here.
				if (app.Localizations.Count > 1)
				{
					error?.Invoke("No localization for " + app.PackageName + " matches default localization + '" + app.DefaultLocale + "'; cannot continue.\nMake sure the 'DefaultLocale' property is set for App and that it matches on of the localizations 'Locale' property");
					return false;
				}
				// A single localization is promoted to the default even when its locale differs
				// from DefaultLocale, and only a warning is raised.
				@default = app.Localizations.First();
				warn?.Invoke("No localization for " + app.PackageName + " matches default localization + '" + app.DefaultLocale + "'; selecting the '" + @default.Locale + "' localization as the default since this is the only localization");
			}

			if (@default != null)
			{
				// The default is visited too; its own nulls stay null because they are copied from
				// itself.
				foreach (var loc in app.Localizations)
				{					
					if (loc.AppName == null)
					{
						loc.AppName = @default.AppName;
					}
					if (loc.IconImage == null)
					{
						loc.IconImage = @default.IconImage;
					}
					if (loc.LaunchImage == null)
					{
						loc.LaunchImage = @default.LaunchImage;
					}
					if (loc.FeatureImage == null)
					{
						loc.FeatureImage = @default.FeatureImage;
					}
					if (loc.LogoImage == null)
					{
						loc.LogoImage = @default.LogoImage;
					}
					if (loc.AboutPage == null)
					{
						// Missing pages get only the default's menu placement and background
						// image, not its text, so each locale keeps its own wording.
						loc.AboutPage = CreateLocalizedBottomPageFromDefault(@default.AboutPage);
					}
					if (loc.IntroPage == null)
					{
						loc.IntroPage = CreateLocalizedBottomPageFromDefault(@default.IntroPage);
					}
					if (loc.SettingsPage == null)
					{
						loc.SettingsPage = CreateLocalizedBottomPageFromDefault(@default.SettingsPage);
					}
				}
			}

				


			// With a single venue, missing venue images may borrow the app-level default images.
			// With several venues each venue must supply its own.
			var onlyOne = customer.Venues.Count == 1;
			foreach (var venue in customer.Venues)
			{
				// Unlike the app-level lookup, this compares locales with ==, so the venue
				// localization's locale must match the default's casing exactly.
				var venueDefault = app.VenueLocalizations.FirstOrDefault(l => l.VenueId == venue.Id && l.Locale == @default.Locale);
				if (venueDefault == null)
				{
					error?.Invoke("No venue localization in " + app.PackageName + " for venue " + venue.Name + " that matches default localization \"" + @default.Locale + "\"; cannot continue, Make sure app/venue id is set and app id matches venue appConfigurationId");
					return false;
				}
				
				if (venueDefault != null)
				{
					if (venueDefault.IconImage == null)
					{						
						// The app default images are used here only when the customer has exactly
						// one venue; otherwise the first missing image ends validation.
						if (onlyOne)							
							venueDefault.IconImage = @default.IconImage;										
						else
						{
							error?.Invoke("No icon image for " + venue.Name  + "; cannot continue");
							return false;
						}
					}						
					if (venueDefault.FeatureImage == null)
					{										
						if (onlyOne)																			
							venueDefault.FeatureImage = @default.FeatureImage;														
						else
						{
							error?.Invoke("No feature image for " + venue.Name + "; cannot continue");
							return false;
						}
					}						 
					if (venueDefault.LogoImage == null)
					{										
						if (onlyOne)																			
							venueDefault.LogoImage = @default.LogoImage;													
						else
						{
							error?.Invoke("No logo image for " + venue.Name + "; cannot continue");
							return false;
						}
					}



					// Every other locale of the same venue inherits names, images and page
					// skeletons from this venue's default-locale entry, which was completed above.
					foreach (var loc in app.VenueLocalizations.Where(l => l.VenueId == venue.Id && l.Locale != venueDefault.Locale))
					{
						if (loc.AppName == null)
						{
							loc.AppName = venueDefault.AppName;
						}
						if (loc.IconImage == null)
						{
							loc.IconImage = venueDefault.IconImage;
						}
						if (loc.FeatureImage == null)
						{
							loc.FeatureImage = venueDefault.FeatureImage;
						}
						if (loc.LogoImage == null)
						{
							loc.LogoImage = venueDefault.LogoImage;
						}
						if (loc.GuidePage == null)
						{
							loc.GuidePage = CreateLocalizedPageFromDefault(venueDefault.GuidePage);
						}
						if (loc.ExhibitionsPage == null)
						{
							loc.ExhibitionsPage = CreateLocalizedPageFromDefault(venueDefault.ExhibitionsPage);
						}
						if (loc.NearbyDisplayPage == null)
						{
							loc.NearbyDisplayPage = CreateLocalizedPageFromDefault(venueDefault.NearbyDisplayPage);
						}
						if (loc.AboutPage == null)
						{
							loc.AboutPage = CreateLocalizedBottomPageFromDefault(venueDefault.AboutPage);
						}
						if (loc.SettingsPage == null)
						{
							loc.SettingsPage = CreateLocalizedBottomPageFromDefault(venueDefault.SettingsPage);
						}
						if (loc.GamesPage == null)
						{
							loc.GamesPage = CreateLocalizedPageFromDefault(venueDefault.GamesPage);
						}
					}
				}
			}

			// Runs after the gap filling, so a cloned nn or nb localization carries the filled-in
			// values. Its result does not affect the return value.
			ValidateNorwegianLocalization(customer, app, error, warn);

			return true;
		}

		public static bool IsDefaultLocale(Admin.Models.AppConfiguration app, string locale)
		{
			return AreLocalesEqual(locale, app.DefaultLocale);
		}

		/// <summary>
		/// Case-insensitive comparison by lowercasing both sides, e.g. "NB" equals "nb". Regions
		/// are compared too, so "en" does not equal "en-US".
		/// </summary>
		public static bool AreLocalesEqual(string locale1, string locale2)
		{
			return locale1.ToLower() == locale2.ToLower();
		}		

		/// <summary>
		/// Ensures that when one of the Norwegian variants nn or nb exists, the other exists as
		/// well, by cloning it. This is applied to app localizations and to each venue's
		/// localizations.
		/// </summary>
		public static void ValidateNorwegianLocalization(Admin.Models.Customer customer, Admin.Models.AppConfiguration app, Feedback error, Feedback warn)
		{
			// The whole step, including the venue part, is skipped when the app has one
			// localization or none.
			if (app.Localizations.Count > 1)
			{
				var nnLocalization = app.Localizations.FirstOrDefault(l => l.Locale.StartsWith("nn"));
				var nbLocalization = app.Localizations.FirstOrDefault(l => l.Locale.StartsWith("nb"));

				if (nnLocalization != null && nbLocalization == null)
				{
					// The clone is a JSON deep copy, so changes to it do not reach the source. Its
					// locale is set to plain "nb" even when the source was, say, "nn-NO".
					nbLocalization = nnLocalization.Clone();
					nbLocalization.Locale = "nb";
					app.Localizations.Add(nbLocalization);
					warn?.Invoke("Duplicated nn localization to nb localization for " + app.PackageName + " to ensure proper functionality on all platforms");
				}
				else if (nbLocalization != null && nnLocalization == null)
				{
					nnLocalization = nbLocalization.Clone();
					nnLocalization.Locale = "nn";
					app.Localizations.Add(nnLocalization);
					warn?.Invoke("Duplicated nb localization to nn localization for " + app.PackageName + " to ensure proper functionality on all platforms");
				}

				// Venue localizations are mirrored per venue, independently of whether the
				// app-level pair already existed.
				foreach (var venue in customer.Venues)
				{
					var nnVenueLocalization = app.VenueLocalizations.FirstOrDefault(l => l.VenueId == venue.Id && l.Locale.StartsWith("nn"));
					var nbVenueLocalization = app.VenueLocalizations.FirstOrDefault(l => l.VenueId == venue.Id && l.Locale.StartsWith("nb"));

					if (nnVenueLocalization != null && nbVenueLocalization == null)
					{
						nbVenueLocalization = nnVenueLocalization.Clone();
						nbVenueLocalization.Locale = "nb";
						app.VenueLocalizations.Add(nbVenueLocalization);
						warn?.Invoke("Duplicated nn venue localization to nb localization for " + app.PackageName + "/" + venue.Name + " to ensure proper functionality on all platforms");
					}
					else if (nbVenueLocalization != null && nnVenueLocalization == null)
					{
						nnVenueLocalization = nbVenueLocalization.Clone();
						nnVenueLocalization.Locale = "nn";
						app.VenueLocalizations.Add(nnVenueLocalization);
						warn?.Invoke("Duplicated nb venue localization to nn localization for " + app.PackageName + "/" + venue.Name + " to ensure proper functionality on all platforms");
					}
				}

				
			}			
		}

		#endregion		

		/// <summary>
		/// Overlays each overriding localization's AppIntro onto the matching locale of master and
		/// writes the result back into overriding; master keeps its values. Localizations without
		/// an intro, or without a master counterpart that has one, are left untouched.
		/// </summary>
		public static void Merge(Admin.Models.AppConfiguration master, Admin.Models.AppConfiguration overriding)
		{
			if (master == null || overriding == null)
				return;

			foreach (var loc in overriding.Localizations)
			{
				if (loc.AppIntro != null)
				{
					// The match first tries the full platform string, then the bare language code,
					// so an overriding "nb-NO" can fall back to a master "nb".
					var localization = GetMatchingLocalizationFromOtherConfiguration(loc, master);
					if (localization != null && localization.AppIntro != null)
					{
						
						var combinedAppIntro = Merge(localization.AppIntro, loc.AppIntro);
						var items = new List<AppIntroItem>();

						// UseDefaultItems keeps master's item list and order, replacing an item
						// with the merged version when overriding has the same key. Overriding
						// items whose key is not in master are dropped, and unchanged items are
						// master's own instances.
						if (loc.AppIntro.UseDefaultItems)
						{
							foreach (var defaultItem in localization.AppIntro.IntroItems)
							{
								// Keys are compared with ==, so they are case-sensitive and a null
								// key matches only a null key.
								var item = loc.AppIntro.IntroItems.FirstOrDefault(i => i.Key == defaultItem.Key);
								if (item != null)
								{									
									items.Add(Merge(defaultItem, item));
								}
								else
								{									
									items.Add(defaultItem);
								}
							}
						}
						else
						{
							// Without defaults the overriding list defines order and content, and
							// i is kept only for the error message position.
							for (int i = 0; i < loc.AppIntro.IntroItems.Count; i++)
							{
								var item = loc.AppIntro.IntroItems[i];
								// A keyed item must exist in master or the whole merge throws.
								// Unkeyed items are taken as they are and must stand on their own.
								if (!string.IsNullOrEmpty(item.Key))
								{
									var defaultitem = localization.AppIntro.IntroItems.FirstOrDefault(d => d.Key == item.Key);
									if (defaultitem != null)
									{
										item = Merge(defaultitem, item);
									}
									else
									{
										throw new Exception("default intro item with key '" + item.Key + "' could not be found, make sure the key match a key in the defaultConfig.json file or remove the key");
									}
								}

								// After merging, each item still needs an image, title, subtitle
								// or description, otherwise the merge throws.
								if (ValidateAppIntroItem(item))
								{
									items.Add(item);
								}
								else
								{
									throw new Exception($"Intro item at position {i} for localization '{loc.Locale}' is missing required image, text or a default key, this must be set when UseDefaultItems = false");
								}
							}
						}
						combinedAppIntro.IntroItems = items;
						// An intro with no items left is dropped by setting it to null rather than
						// kept empty.
						loc.AppIntro = combinedAppIntro.IntroItems.Count > 0 ? combinedAppIntro : null;

					}
				}
			}			
		}

		/// <summary>
		/// Returns a merged copy: master is cloned, then each overriding field that counts as set
		/// replaces the copy's value. IntroItems stay as cloned from master; the caller replaces
		/// them.
		/// </summary>
		public static AppIntro Merge(AppIntro master, AppIntro overriding)
		{
			// Cloning keeps master unchanged, so it can be merged against several overriding
			// locales.
			var validatedMasterAppIntro = master.Clone();

			if (overriding.Image != null)
				validatedMasterAppIntro.Image = overriding.Image;
			// Zero means unset for the delays, so an override cannot set a delay back to 0.
			if (overriding.AnimationFadeDelay != 0)
				validatedMasterAppIntro.AnimationFadeDelay = overriding.AnimationFadeDelay;
			if (overriding.AnimationScaleDelay != 0)
				validatedMasterAppIntro.AnimationScaleDelay = overriding.AnimationScaleDelay;
			if (overriding.AnimationTranslateDelay != 0)
				validatedMasterAppIntro.AnimationTranslateDelay = overriding.AnimationTranslateDelay;
			if (IsSet(overriding.AnimeScaleTo))
				validatedMasterAppIntro.AnimeScaleTo = overriding.AnimeScaleTo;
			if (IsSet(overriding.AnimeTranslateTo))
				validatedMasterAppIntro.AnimeTranslateTo = overriding.AnimeTranslateTo;
			if (IsSet(overriding.DoneButton))
				validatedMasterAppIntro.DoneButton = overriding.DoneButton;
			if (overriding.Logo != null)
				validatedMasterAppIntro.Logo = overriding.Logo;
			if (IsSet(overriding.NextButton))
				validatedMasterAppIntro.NextButton = overriding.NextButton;
			if (IsSet(overriding.PageColor))
				validatedMasterAppIntro.PageColor = overriding.PageColor;
			if (IsSet(overriding.SkipButton))
				validatedMasterAppIntro.SkipButton = overriding.SkipButton;
			// Only true overrides, so an overriding false cannot turn off a master's true.
			if (overriding.ShowLogoAnimation)
				validatedMasterAppIntro.ShowLogoAnimation = overriding.ShowLogoAnimation;
			if (overriding.StartDelay != 0)
				validatedMasterAppIntro.StartDelay = overriding.StartDelay;

			return validatedMasterAppIntro;
		}

		/// <summary>
		/// Same overlay rule for a single intro item. References and the nullable flag override
		/// when non-null, and strings override when non-null. An empty string therefore does
		/// replace master's text.
		/// </summary>
		public static AppIntroItem Merge(AppIntroItem master, AppIntroItem overriding)
		{
			var validatedMasterItem = master.Clone();
			if (overriding.Image != null)
				validatedMasterItem.Image = overriding.Image;
			if (IsSet(overriding.Title))
				validatedMasterItem.Title = overriding.Title;
			if (IsSet(overriding.Subtitle))
				validatedMasterItem.Subtitle = overriding.Subtitle;
			if (IsSet(overriding.Description))
				validatedMasterItem.Description = overriding.Description;
			// This is a nullable flag, so an explicit false overrides too, unlike
			// ShowLogoAnimation.
			if (overriding.IsPermissionRequired != null)
				validatedMasterItem.IsPermissionRequired = overriding.IsPermissionRequired;
			if (IsSet(overriding.Permission))
				validatedMasterItem.Permission = overriding.Permission;
			if (IsSet(overriding.PermissionText))
				validatedMasterItem.PermissionText = overriding.PermissionText;
			if (IsSet(overriding.TitleTextColor))
				validatedMasterItem.TitleTextColor = overriding.TitleTextColor;
			if (IsSet(overriding.TextColor))
				validatedMasterItem.TextColor = overriding.TextColor;

			return validatedMasterItem;
		}

		/// <summary>
		/// Returns null when no locale matches DefaultLocale and there is more than one
		/// localization. This is the same rule as the validators but without reporting.
		/// </summary>
		public static Admin.Models.AppLocalization GetDefaultLocalization(Admin.Models.AppConfiguration app)
		{
			var defaultLocaliztion = app.Localizations.FirstOrDefault(l => IsDefaultLocale(app, l.Locale));
			if (defaultLocaliztion == null && app.Localizations.Count == 1)
				defaultLocaliztion = app.Localizations[0];
			return defaultLocaliztion;
		}

		/// <summary>
		/// Finds the localization in otherConfig for the same language, preferring an exact
		/// platform-string match over a language-code match. Both comparisons are case-insensitive,
		/// and the result is null when neither matches.
		/// </summary>
		public static Admin.Models.AppLocalization GetMatchingLocalizationFromOtherConfiguration(Admin.Models.AppLocalization localization, Admin.Models.AppConfiguration otherConfig)
		{			
			var platformCulture = new PlatformCulture(localization.Locale);
			var localz = otherConfig.Localizations.FirstOrDefault (l => AreLocalesEqual (l.Locale, platformCulture.PlatformString));
			if (localz == null)
				localz = otherConfig.Localizations.FirstOrDefault (l => AreLocalesEqual (l.Locale, platformCulture.LanguageCode));			

			return localz;
		}

		/// <summary>
		/// Makes a new page holding only the source's menu section, order and background image. A
		/// null source yields null.
		/// </summary>
		public static Admin.Models.BottomPageLocalization CreateLocalizedBottomPageFromDefault(Admin.Models.BottomPageLocalization page)
		{
			if (page == null)
				return null;
			
			return new BottomPageLocalization
			{
				MenuSection = page.MenuSection,
				Order = page.Order,
				BackgroundImage = page.BackgroundImage
			};			
		}

		public static Admin.Models.PageLocalization CreateLocalizedPageFromDefault(Admin.Models.PageLocalization page)
		{
			if (page == null)
				return null;
			
			return new PageLocalization
			{
				MenuSection = page.MenuSection,
				Order = page.Order,
				BackgroundImage = page.BackgroundImage
			};
		}

		/// <summary>
		/// Turns an asset URL into an absolute one. Empty input gives null; http, https and
		/// resource URLs pass through unchanged. Relative and file URLs are joined onto basePath,
		/// and a basePath of any other scheme throws.
		/// </summary>
		public static string ResolvePath(string basePath, string relativeUrl)
		{
			if (string.IsNullOrEmpty(relativeUrl))
				return null;
			if (relativeUrl.StartsWith("file://"))
			{
				if (basePath.StartsWith("file://"))
					basePath = basePath.Substring(7);
				// Path.Combine returns the second part alone when it is rooted, so an absolute
				// file path ignores basePath.
				return "file://" + Path.Combine(basePath, relativeUrl.Substring(7));
			}
			else if (relativeUrl.StartsWith("http://"))
			{
				return relativeUrl; /* do not convert, this is a valid url */
			}
			else if (relativeUrl.StartsWith("https://"))
			{
				return relativeUrl; /* do not convert, this is a valid url */
			}
			else if (relativeUrl.StartsWith("resource://"))
			{
				return relativeUrl; /* do not convert, this needs to be resolved in the app */
			}
			else if (basePath.StartsWith("file://"))
			{
				basePath = basePath.Substring(7);
				return "file://" + Path.Combine(basePath, relativeUrl);
			}
			else if (basePath.StartsWith("http://") || basePath.StartsWith("https://"))
			{ // relativeUrl could be relative or absolute
				return new Uri(new Uri(basePath), relativeUrl).ToString();
			}
			// Reached when relativeUrl has no known scheme and basePath is neither file nor
			// http(s).
			throw new ArgumentException("Unknown URL " + relativeUrl);
		}

		/// <summary>
		/// Null or empty locale codes are exported as "en"; any other value passes through
		/// unchanged.
		/// </summary>
		public static string GetExternalLocale(string internalLocale)
		{
			return string.IsNullOrEmpty (internalLocale) ? "en" : internalLocale;
		}

		/// <summary>
		/// Builds the app configuration from the customer and app models. It throws
		/// ArgumentException where the validators would report errors: no usable default
		/// localization, or a venue without a default-locale venue localization. Image URLs are
		/// mapped through getFileAppPath with the customer.
		/// </summary>
		public static Forum.Models.AppConfig.AppConfiguration CreateAppConfiguration(Admin.Models.Customer customer, Admin.Models.AppConfiguration app, GetPath getFileAppPath)
		{
			var defaultLocalization = app.Localizations.FirstOrDefault(x => IsDefaultLocale(app, x.Locale));
			if (defaultLocalization == null)
			{
				if (app.Localizations.Count == 1)
				{
					defaultLocalization = app.Localizations[0];
				}
				else throw new ArgumentException("No default localization for " + app.PackageName);
			}
			foreach (var venue in customer.Venues)
			{
				// Exact, case-sensitive locale match, the same test CreateAppVenueConfiguration
				// uses later, so a venue passing here always finds its default entry there.
				var defaultVenueLocalization = app.VenueLocalizations.FirstOrDefault(x => x.VenueId == venue.Id && x.Locale == defaultLocalization.Locale);
				if (defaultVenueLocalization == null)
					throw new ArgumentException("No venue localization in " + app.PackageName + " for venue " + venue.Name + " that matches default localization \"" + defaultLocalization.Locale + "\"");
			}
			var config = new AppConfig.AppConfiguration();
			// Stamped in UTC at build time, so two builds from identical input differ in this
			// field.
			config.LastModified = DateTime.UtcNow;
			config.AppOrganization = new AppOrganization();

			config.AppOrganization.AccentColor = customer.ColourAccent;
			// The forum domain serves as both the base URL and the region identifier.
			config.AppOrganization.BaseUrl = customer.ForumDomain;
			config.AppOrganization.BeaconUUID = "921ebaaa-52ab-4fe5-bf00-aac13806630b";
			config.AppOrganization.FeatureImage = getFileAppPath.Invoke(defaultLocalization.FeatureImage?.Url, customer);
			config.AppOrganization.IconImage = getFileAppPath.Invoke(defaultLocalization.IconImage?.Url, customer);
			config.AppOrganization.LogoImage = getFileAppPath.Invoke(defaultLocalization.LogoImage?.Url, customer);
			config.AppOrganization.PageBackgroundColor = customer.ColourWindowBackground;
			config.AppOrganization.PageTitleColor = customer.ColourNavigationBarTitle;
			config.AppOrganization.PrimaryColor = customer.ColourPrimary;
			config.AppOrganization.PrimaryDarkColor = customer.ColourPrimaryDark;

			config.AppOrganization.RegionIdentifier = customer.ForumDomain;

			// One org localization per app localization, in list order. Each receives the default
			// so the about page can use its logo.
			config.AppOrganization.Localizations = app.Localizations.Select(localization => CreateAppLocalization(customer, getFileAppPath, localization, defaultLocalization)).ToList();
			config.AppOrganization.VenueConfigurations = customer.Venues.Select(venue => CreateAppVenueConfiguration(customer, app, getFileAppPath, venue, defaultLocalization)).ToList();

			return config;
		}


		/// <summary>
		/// Builds one venue entry: colours, flags and default-locale images at venue level, then
		/// one localization per venue localization. Guide layout flags are split into separate
		/// booleans, and the title bar is hidden when the TitleBar flag is absent.
		/// </summary>
		private static AppVenueConfiguration CreateAppVenueConfiguration(Admin.Models.Customer customer, Admin.Models.AppConfiguration app, GetPath getFileAppPath, Admin.Models.Venue venue, Admin.Models.AppLocalization defaultLocalization)
		{
			// Can be null here only when this is called outside CreateAppConfiguration's check.
			// The null-conditional URL reads then pass null to getFileAppPath.
			var venueDefaultLocalization = app.VenueLocalizations.FirstOrDefault(al => al.VenueId == venue.Id && al.Locale == defaultLocalization.Locale);
			var config = new AppVenueConfiguration()
			{
				AccentColor = venue.ColourAccent,
				AlwaysAllowContent = venue.AlwaysAllowContent,
				BeaconMajor = venue.BeaconMajor,
				FeatureImage = getFileAppPath.Invoke(venueDefaultLocalization?.FeatureImage?.Url, customer),
				FollowUser = venue.MapFollowUser,
				GuideHidePageTitleBar = !(venue.GuideLayout.HasFlag(GuideLayout.TitleBar)),
				GuideIntroFrontPageImage = getFileAppPath.Invoke(venueDefaultLocalization?.GuideIntroMainImage?.Url, customer),
				GuideIntroDetailsPageImage = getFileAppPath.Invoke(venueDefaultLocalization?.GuideIntroDetailsImage?.Url, customer),
				GuideShowCarouselExplorePage = venue.ShowExplorePage,
				GuideShowCarouselMapPage = venue.ShowMapPage,
				GuideShowDarkTheme = venue.GuideLayout.HasFlag(GuideLayout.Dark),
				GuideShowInfoAction = venue.ShowGuideInfoAction,
				GuideShowMapAction = venue.ShowGuideMapAction,
				GuideShowExhibitionsAction = venue.ShowGuideExhibitionsAction,
				GuideShowOnboarding = venue.ShowGuideIntro,
				GuideShowModalDetailsPage = venue.ShowGuideDetails,
				GuideUseCardLayout = venue.GuideLayout.HasFlag(GuideLayout.Card),
				IconImage = getFileAppPath.Invoke(venueDefaultLocalization?.IconImage?.Url, customer),
				Id = venue.Id,
				Latitude = venue.Latitude,
				LogoImage = getFileAppPath.Invoke(venueDefaultLocalization?.LogoImage?.Url, customer),
				Longitude = venue.Longitude,
				PageBackgroundColor = venue.ColourWindowBackground,
				PageTitleColor = venue.ColourNavigationBarTitle,
				PrimaryColor = venue.ColourPrimary,
				PrimaryDarkColor = venue.ColourPrimaryDark,
				SettingsShowGuideHideTitlebarOption = venue.ShowTitlebarSettingIsVisible,
				SettingsShowGuideOnboardingOption = venue.ShowGuideIntroSettingIsVisible,
				SettingsShowGuideUseCardLayoutOption = venue.ShowGuideLayoutSettingIsVisible,
				SettingsShowGuideUseDarkThemeOption = venue.ShowThemeSettingIsVisible
			};
			// Localizations are taken in VenueLocalizations order for this venue only. Hero images
			// for the exhibitions, guides and games pages all come from the feature image. The
			// name and homepage fall back to the venue's own values, and the intro page is set
			// only for single-venue customers.
			config.Localizations = app.VenueLocalizations.Where(al => al.VenueId == venue.Id).Select(al => new AppConfig.AppVenueLocalization
			{
				AboutPage = CreatePage(al.AboutPage, customer, getFileAppPath).SetLogo(getFileAppPath.Invoke(al.LogoImage?.Url, customer)).SetInfoDescription(al.CompanyInfoText),
				EnterMessage = al.EnterMessage,
				EnterTitle = al.EnterTitle,
				ExhibitionsPage = CreatePage(al.ExhibitionsPage, customer, getFileAppPath).SetHeroImage(getFileAppPath.Invoke(al.FeatureImage?.Url, customer)).SetInfoTitle(al.ExhibitionsPageTitle).SetInfoSubtitle(al.ExhibitionsPageSubtitle).SetInfoDescription(al.ExhibitionsPageText),
				ExitMessage = al.ExitMessage,
				ExitTitle = al.ExitTitle,
				GuidesPage = CreatePage(al.GuidePage, customer, getFileAppPath).SetHeroImage(getFileAppPath.Invoke(al.FeatureImage?.Url, customer)).SetInfoTitle(al.MainPageTitle).SetInfoSubtitle(al.MainPageSubtitle).SetInfoDescription(al.MainPageText),
				GamesPage = CreatePage(al.GamesPage, customer, getFileAppPath).SetHeroImage(getFileAppPath.Invoke(al.FeatureImage?.Url, customer)).SetInfoTitle(al.GamesPageTitle).SetInfoSubtitle(al.GamesPageSubtitle).SetInfoDescription(al.GamesPageText),
				IntroPage = OverrideOrgIntroPage(al, customer, app, getFileAppPath),
				LocaleCode = GetExternalLocale(al.Locale),
				MainMenuPage = new PageConfig
				{
					PageInfoTitle = al.MainMenuTitle,
					PageInfoSubtitle = al.MainMenuShortDescription,
					PageBackgroundColor = venue.ColourMenuBackground,
					PageFooterColor = venue.ColourMenuFooter,
					ContentUrl = al.HomepageUrl ?? venue.HomepageUrl
				},
				Name = al.AppName ?? venue.Name,				
				NearbyDisplayPage = CreatePage(al.NearbyDisplayPage, customer, getFileAppPath),
				NearbyMessage = al.NearbyMessage,
				NearbyTitle = al.NearbyTitle,
				PodcastFeedPages = CreateFeeds(al.PodcastFeeds, customer, getFileAppPath),
				RssFeedPages = CreateFeeds(al.RssFeeds, customer, getFileAppPath),
				TwitterFeedPages = CreateTwitter(al.TwitterFeeds, customer, al.TwitterUrl, getFileAppPath),
				SettingsPage = CreatePage(al.SettingsPage, customer, getFileAppPath),
				SocialInfoText = al.SocialInfoText,
				StartGuideButtonLabel = al.GuideStartButtonLabel,
				SocialSites = CreateSocialSites(al)
			}).ToList();
			return config;
		}

		#region Model Conversion

		/// <summary>
		/// Builds one org-level localization. Menu colours come from the customer, and the about
		/// page logo comes from the default localization, while the venues page uses this
		/// localization's own logo and feature image.
		/// </summary>
		private static Forum.Models.AppConfig.AppOrgLocalization CreateAppLocalization(Admin.Models.Customer customer, GetPath getFileAppPath, Admin.Models.AppLocalization localization, Admin.Models.AppLocalization defaultLocalization)
		{
			// The intro is resolved in place, so the source model's image URLs are replaced by the
			// getFileAppPath results. A second build would pass already-resolved URLs through
			// again.
			AppIntro appIntro = ResolveAppIntroUrls(customer, localization.AppIntro, getFileAppPath);
			var locale = new AppOrgLocalization()
			{
				LocaleCode = GetExternalLocale(localization.Locale),
				AppOnboardingJson = appIntro,
				Name = localization.AppName,
				SocialInfoText = localization.SocialInfoText,
				SocialSites = CreateSocialSites(localization),
				EnterMessage = localization.EnterMessage,
				EnterTitle = localization.EnterTitle,
				ExitMessage = localization.ExitMessage,
				ExitTitle = localization.ExitTitle,
				NearbyMessage = localization.NearbyMessage,
				NearbyTitle = localization.NearbyTitle,
				MainMenuPage = new PageConfig
				{
					PageInfoTitle = localization.MainMenuTitle,
					PageInfoSubtitle = localization.MainMenuShortDescription,
					PageBackgroundColor = customer.ColourMenuBackground,
					PageFooterColor = customer.ColourMenuFooter,
					ContentUrl = localization.HomepageUrl
				}
			};
			
			locale.AboutPage = CreatePage(localization.AboutPage, customer, getFileAppPath).SetInfoDescription(localization.CompanyInfoText).SetLogo(getFileAppPath.Invoke (defaultLocalization.LogoImage?.Url, customer));
			locale.IntroPage = CreatePage(localization.IntroPage, customer, getFileAppPath);
			// allowNull is false here, so the venues page always exists even without a source
			// page, and the setters always have an object. Its title falls back to the customer
			// name.
			locale.VenuesPage = CreatePage(localization.VenuesPage, customer, getFileAppPath, false).SetLogo(getFileAppPath.Invoke(localization.LogoImage?.Url, customer)).SetHeroImage(getFileAppPath.Invoke(localization.FeatureImage?.Url, customer)).SetInfoTitle(localization.MainPageTitle ?? customer.Name).SetInfoSubtitle(localization.MainPageSubtitle).SetInfoDescription(localization.MainPageText);
			locale.PodcastFeedPages = CreateFeeds(localization.PodcastFeeds, customer, getFileAppPath);
			locale.RssFeedPages = CreateFeeds(localization.RssFeeds, customer, getFileAppPath);
			locale.TwitterFeedPages = CreateTwitter(localization.TwitterFeeds, customer, localization.TwitterUrl, getFileAppPath);
			locale.SettingsPage = CreatePage(localization.SettingsPage, customer, getFileAppPath);

			return locale;
		}


		/// <summary>
		/// Only null counts as unset, so an empty string is a real value for the merges.
		/// </summary>
		private static bool IsSet(string setting)
		{
			return setting != null;
		}

		/// <summary>
		/// Null and "" both count as empty; whitespace does not.
		/// </summary>
		private static bool IsEmpty(string setting)
		{
			return string.IsNullOrEmpty(setting);
		}

		private static AppIntro ResolveAppIntroUrls(Admin.Models.Customer customer, AppIntro appIntro, GetPath getFileAppPath)
		{
			if (appIntro == null)
				return null;

			if (appIntro.Image != null)
				appIntro.Image.Url = getFileAppPath.Invoke(appIntro.Image.Url, customer);

			if (appIntro.Logo != null)
				appIntro.Logo.Url = getFileAppPath.Invoke(appIntro.Logo.Url, customer);

			foreach (var item in appIntro.IntroItems)
			{
				if (item.Image != null)
					item.Image.Url = getFileAppPath.Invoke(item.Image.Url, customer);

			}

			return appIntro;
		}

		/// <summary>
		/// Returns false for null or for an item whose image URL, title, subtitle and description
		/// are all null or whitespace. Any one of them with content is enough.
		/// </summary>
		public static bool ValidateAppIntroItem(AppIntroItem item)
		{
			if (item == null ||
				(string.IsNullOrWhiteSpace(item.Image?.Url) &&
				string.IsNullOrWhiteSpace(item.Title) &&
				string.IsNullOrWhiteSpace(item.Subtitle) &&
				string.IsNullOrWhiteSpace(item.Description)))
				return false;

			return true;
		}

		/// <summary>
		/// Only a single-venue customer gets the org intro page copied into the venue localization,
		/// taken from the org localization with the exact same locale. With several venues the
		/// result is null.
		/// </summary>
		private static AppConfig.PageConfig OverrideOrgIntroPage(Admin.Models.AppVenueLocalization al, Admin.Models.Customer customer, Admin.Models.AppConfiguration app, GetPath getFileAppPath)
		{
			if (customer.Venues.Count == 1)
			{
				// First throws when no org localization has exactly this locale, so every venue
				// locale needs a counterpart.
				return CreatePage(app.Localizations.First(l => l.Locale == al.Locale).IntroPage, customer, getFileAppPath);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// With two or more pages every page needs a non-blank menu title, and titles must differ
		/// ignoring case. "News" and "news" clash, for example. A single page or null is returned
		/// unchecked, and the same array comes back.
		/// </summary>
		private static AppConfig.PageConfig[] ValidatePagesMenuItemTitle(AppConfig.PageConfig[] pages, string pageType)
		{
			if (pages != null && pages.Count() > 1)
			{
				IList<string> menuTitles = new List<string>();
				foreach (var page in pages)
				{
					if (string.IsNullOrWhiteSpace(page.MenuItemConfig?.Title))
					{
						throw new ArgumentException("Failed on EMPTY Menu Item Title for " + pageType + " page!" + "\n-> When multiple " + pageType + " pages are added, the menu titles must be set to distinguish the "+ pageType + " page in the menu");
					}

					// Titles seen so far are kept in menuTitles, so the check is against every
					// earlier page.
					if (menuTitles.Any(s => s.Equals(page.MenuItemConfig.Title, StringComparison.OrdinalIgnoreCase)))
					{
						throw new ArgumentException("Failed on EQUAL Menu Item Title: " + page.MenuItemConfig.Title + "\n-> When multiple " + pageType + " pages are added, the menu titles must be different to distinguish the "+ pageType + " page in the menu");
					}

					menuTitles.Add(page.MenuItemConfig.Title);
				}
			}
			return pages;
		}

		/// <summary>
		/// Builds one Twitter page per feed, with the screen name taken from the feed URL or,
		/// failing that, the localization's Twitter URL. Null feeds give null, and menu titles are
		/// checked as in ValidatePagesMenuItemTitle.
		/// </summary>
		private static IList<AppConfig.PageConfig> CreateTwitter(Admin.Models.Feed[] feeds, Admin.Models.Customer customer, string twitterUrl, GetPath getFileAppPath)
		{
			if (feeds == null)
				return null;

			return ValidatePagesMenuItemTitle(feeds.Select(feed =>
			   CreatePage(feed, customer, getFileAppPath)
							 .SetContentConfig(
								new TwitterFeedConfig
								 {
									 TwitterApiScreenName = GetTwitterUserName(feed.Url ?? twitterUrl),
									 TwitterApiConsumerKey = "YOUR_TWITTER_CONSUMER_KEY",
									 TwitterApiConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET"
								 }
							 )
							 .SetOpenContentUrlInBrowser(feed.ViewFeedInBrowser)
							 .SetOpenContentLinksInBrowser(feed.ViewContentInBrowser)).ToArray(), "Twitter Feed");
		}

		private static string GetTwitterUserName(string url)
		{
			if (url.StartsWith("http") || url.StartsWith("https"))
			{
				var uri = new Uri(url);
				return uri.Segments[uri.Segments.Length - 1];
			}
			else
				return url;
		}

		/// <summary>
		/// Used for both podcast and RSS feeds, with each page's content URL set to the feed URL.
		/// Null feeds give null.
		/// </summary>
		private static IList<AppConfig.PageConfig> CreateFeeds(Admin.Models.Feed[] feeds, Admin.Models.Customer customer, GetPath getFileAppPath)
		{
			if (feeds == null)
				return null;

			return ValidatePagesMenuItemTitle(feeds.Select(feed =>
				CreatePage(feed, customer, getFileAppPath)
					.SetContentUrl(feed.Url)
					.SetOpenContentUrlInBrowser(feed.ViewFeedInBrowser)
					.SetOpenContentLinksInBrowser(feed.ViewContentInBrowser)).ToArray(), "Rss Feed");
		}

		/// <summary>
		/// Adds a social site for each non-empty URL in a fixed order: Facebook, Flickr, Instagram,
		/// LinkedIn, Pinterest, Twitter, YouTube. With none set the result is an empty list, not
		/// null.
		/// </summary>
		private static IList<AppConfig.SocialSite> CreateSocialSites(Admin.Models.AppLocalization al)
		{
			List<AppConfig.SocialSite> list = new List<SocialSite>();
			if (!IsEmpty(al.FacebookUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Facebook, Url = al.FacebookUrl, Title = al.FacebookTitle });
			if (!IsEmpty(al.FlickrUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Flickr, Url = al.FlickrUrl, Title = al.FlickrTitle });
			if (!IsEmpty(al.InstagramUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Instagram, Url = al.InstagramUrl, Title = al.InstagramTitle });
			if (!IsEmpty(al.LinkedInUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.LinkedIn, Url = al.LinkedInUrl, Title = al.LinkedInTitle });
			if (!IsEmpty(al.PinterestUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Pinterest, Url = al.PinterestUrl, Title = al.PinterestTitle });
			if (!IsEmpty(al.TwitterUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Twitter, Url = al.TwitterUrl, Title = al.TwitterTitle });
			if (!IsEmpty(al.YoutubeUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.YouTube, Url = al.YoutubeUrl, Title = al.YoutubeTitle });
			return list;
		}

		/// <summary>
		/// Same fixed order and empty-URL rule as the app-level overload, applied to a venue
		/// localization.
		/// </summary>
		private static IList<AppConfig.SocialSite> CreateSocialSites (Admin.Models.AppVenueLocalization al)
		{
			List<AppConfig.SocialSite> list = new List<SocialSite>();
			if (!IsEmpty(al.FacebookUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Facebook, Url = al.FacebookUrl, Title = al.FacebookTitle});
			if (!IsEmpty(al.FlickrUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Flickr, Url = al.FlickrUrl, Title = al.FlickrTitle});
			if (!IsEmpty(al.InstagramUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Instagram, Url = al.InstagramUrl, Title = al.InstagramTitle});
			if (!IsEmpty(al.LinkedInUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.LinkedIn, Url = al.LinkedInUrl, Title = al.LinkedInTitle});
			if (!IsEmpty(al.PinterestUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Pinterest, Url = al.PinterestUrl, Title = al.PinterestTitle});
			if (!IsEmpty(al.TwitterUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.Twitter, Url = al.TwitterUrl, Title = al.TwitterTitle});
			if (!IsEmpty(al.YoutubeUrl))
				list.Add(new SocialSite { SocialSiteType = SocialSiteType.YouTube, Url = al.YoutubeUrl, Title = al.YoutubeTitle});
			return list;
		}

		/// <summary>
		/// Maps a page to a PageConfig. The title falls back to the menu title and the description
		/// to the page text. A null page gives null, or an empty PageConfig when allowNull is
		/// false. Colour keywords resolve against the customer palette, even for venue pages.
		/// </summary>
		private static AppConfig.PageConfig CreatePage(Admin.Models.PageLocalization page, Admin.Models.Customer customer, GetPath getAppPath, bool allowNull = true)
		{
			var pageConfig = allowNull ? null : new PageConfig();
			return page != null ? new PageConfig
			{
				PageTitle = page.Title ?? page.MenuTitle,
				PageInfoTitle = page.ContentTitle,
				PageInfoSubtitle = page.ContentSubtitle,
				PageInfoDescription = page.ContentDescription ?? page.Text,
				PageInfoLogo = getAppPath.Invoke (page.LogoImage?.Url, customer),
				PageInfoHeroImage = getAppPath.Invoke(page.BackgroundImage?.Url, customer),
				PageInfoColor = GetColour(page.BackgroundImageOverlayColour, customer),
				PageBackgroundColor = GetColour(page.BackgroundColour, customer),
				MenuItemConfig = CreateMenuItemConfig(page)
			} : pageConfig;
		}


		/// <summary>
		/// Expands colour keywords against the customer palette after lowercasing the input. The
		/// rest of the keyword becomes a prefix before the palette hex, e.g. "accent80" with accent
		/// "#FF0000" gives "#80FF0000". Plain colours come back lowercased, e.g. "#ABCDEF" gives
		/// "#abcdef".
		/// </summary>
		public static string GetColour(string colour, Admin.Models.Customer customer)
		{
			if (colour == null)
				return null;

			colour = colour.ToLower();
			// The substring lengths match the keywords: 6 for "accent", 11 for "primarydark", 7
			// for "primary".
			if (colour.StartsWith("accent"))
			{
				return "#" + colour.Substring(6) + customer.ColourAccent.TrimStart('#');
			}
			else if (colour.StartsWith("primarydark"))
			{
				// "primarydark" is tested before "primary", since every "primarydark…" value also
				// starts with "primary".
				return "#" + colour.Substring(11) + customer.ColourPrimaryDark.TrimStart('#');
			}
			else if (colour.StartsWith("primary"))
			{
				return "#" + colour.Substring(7) + customer.ColourPrimary.TrimStart('#');
			}
			else
				return colour;
		}

		/// <summary>
		/// Same keyword expansion as the customer overload, but against the venue's colours.
		/// </summary>
		public static string GetColour(string colour, Admin.Models.Venue customer)
		{
			if (colour == null)
				return null;

			colour = colour.ToLower();
			if (colour.StartsWith("accent"))
			{
				return "#" + colour.Substring(6) + customer.ColourAccent.TrimStart('#');
			}
			else if (colour.StartsWith("primarydark"))
			{
				return "#" + colour.Substring(11) + customer.ColourPrimaryDark.TrimStart('#');
			}
			else if (colour.StartsWith("primary"))
			{
				return "#" + colour.Substring(7) + customer.ColourPrimary.TrimStart('#');
			}
			else
				return colour;
		}

		/// <summary>
		/// A menu item exists once any of order, menu title or menu section is set. A missing
		/// section becomes priority 0 and a missing order becomes 0.
		/// </summary>
		private static AppConfig.MenuItemConfig CreateMenuItemConfig(Admin.Models.PageLocalization page)
		{
			if (page.Order.HasValue || !string.IsNullOrEmpty(page.MenuTitle) || page.MenuSection.HasValue)
			{				
				return new MenuItemConfig 
				{ 
					Priority = (MenuItemPriority?)(page.MenuSection ?? 0), 
					Order = page.Order ?? 0, Title = page.MenuTitle
				};
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Deep copy by a Newtonsoft JSON round trip, so only members Json.NET serializes survive.
		/// A null source gives default(T).
		/// </summary>
		public static T Clone<T>(this T source)
		{
			if (source == null)
				return default(T);

			// Replace makes deserialization build new collections and objects instead of adding to
			// ones created by constructors, so lists are not doubled.
			var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
			return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source), settings);
		}
		#endregion
	}
}
