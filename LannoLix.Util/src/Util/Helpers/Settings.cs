/*
 * Stores and reads app settings as typed key-value pairs in the plugin store returned by
 * CrossSettings.Current. Generic get/set pairs pass a caller's key straight to GetValueOrDefault
 * or AddOrUpdateValue, while named properties fix their own key and default and route through
 * those pairs. Nullable ids are kept as plain ints, with 0 standing for null in both directions.
 * ReplaceOldSettings deletes obsolete keys on every call and copies four old values to new keys
 * once, behind a stored flag. The IsAudioHeadsetConnected setter is the only member that raises an
 * event, and only when the stored value actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace LannoLix.Util.Helpers
{
    public static class Settings
    {
        /// <summary>
        /// Returns CrossSettings.Current on every access, so this class caches nothing and each
        /// read goes to the store.
        /// </summary>
        static ISettings AppSettings
        {
            get { return CrossSettings.Current; }
        }

        #region Boolean

        /// <summary>
        /// Declared as an extension on string, so a caller can write "Key".GetBoolValue(); the
        /// other getters are plain static methods and take the key as an ordinary argument.
        /// </summary>
        public static bool GetBoolValue(this string key, bool defaultValue = false)
        {

            return AppSettings.GetValueOrDefault(key, defaultValue);
        }

        /// <summary>
        /// AddOrUpdateValue overwrites any existing value under the key, so there is no separate
        /// create path.
        /// </summary>
        public static void SetBoolValue(string key, bool value)
        {
            AppSettings.AddOrUpdateValue(key, value);

        }
        #endregion

        #region Int
        /// <summary>
        /// Unlike the bool getter, the caller must pass a default; it is returned when the key is
        /// absent.
        /// </summary>
        public static int GetIntValue(string key, int defaultValue)
        {
            return AppSettings.GetValueOrDefault(key, defaultValue);
        }
        public static void SetIntValue(string key, int value)
        {
            AppSettings.AddOrUpdateValue(key, value);
        }
        #endregion

        #region Long
        /// <summary>
        /// Used by GetDateTime to read the tick count written by SetDateTime.
        /// </summary>
        public static long GetLongValue(string key, long defaultValue)
        {
            return AppSettings.GetValueOrDefault(key, defaultValue);
        }
        public static void SetLongValue(string key, long value)
        {
            AppSettings.AddOrUpdateValue(key, value);
        }
        #endregion

        #region String

        public static string GetStringValue(string key, string defaultValue)
        {
            return AppSettings.GetValueOrDefault(key, defaultValue);
        }

        public static void SetStringValue(string key, string value)
        {
            AppSettings.AddOrUpdateValue(key, value);
        }

        #endregion

        #region Date

        /// <summary>
        /// Stores the DateTime through the plugin's own DateTime overload, a different form from
        /// the tick-based SetDateTime and GetDateTime pair, so read a key back with the pair that
        /// wrote it.
        /// </summary>
        public static DateTime GetDateValue(string key, DateTime defaultValue)
        {
            return AppSettings.GetValueOrDefault(key, defaultValue);
        }
        public static void SetDateValue(string key, DateTime value)
        {
            AppSettings.AddOrUpdateValue(key, value);
        }

        /// <summary>
        /// Converts to UTC before storing, so a local or unspecified time is shifted by the device
        /// offset and a Utc time is kept as it is.
        /// </summary>
        public static void SetDateTime(string key, DateTime dateTime)
        {
            // Stores only the tick count as a long, so the Kind is lost and GetDateTime restores
            // it as Utc.
            SetLongValue(key, dateTime.ToUniversalTime().Ticks);
        }

        public static DateTime GetDateTime(string key)
        {
            // When the key is absent, the fallback is the current UTC tick count, so a never-set
            // key reads as the present moment rather than DateTime.MinValue.
            return new DateTime(GetLongValue(key, DateTime.UtcNow.Ticks), DateTimeKind.Utc);
        }
        #endregion

        #region User Name
        /// <summary>
        /// Reads as an empty string until a name has been stored.
        /// </summary>
        public static string UserName
        {
            get { return GetStringValue("UserName", string.Empty); }
            set { SetStringValue("UserName", value); }
        }
        #endregion


        #region Vibrate Duration

        /// <summary>
        /// Defaults to 200 when no value has been stored; prefixing with Settings. calls the same
        /// methods as the unqualified calls elsewhere.
        /// </summary>
        public static int VibrateDuration
        {
            get { return Settings.GetIntValue("VibrateDuration", 200); }
            set { Settings.SetIntValue("VibrateDuration", value); }
        }
        #endregion

        #region Navigate Back

        /// <summary>
        /// Defaults to true, so navigation back counts as allowed until something stores false.
        /// </summary>
        public static bool CanNavigateBack
        {
            get { return GetBoolValue("CanNavigateBack", true); }
            set { SetBoolValue("CanNavigateBack", value); }
        }

        #endregion

        #region IsAudioHeadset Connected Event

        /// <summary>
        /// Raised from a static property, so the sender argument is always null; handlers get only
        /// the property name in the event args.
        /// </summary>
        public static event System.ComponentModel.PropertyChangedEventHandler IsAudioHeadsetConnectedChanged;

        #endregion

        #region Is Audio Headset plugged
        /// <summary>
        /// An absent key reads as true.
        /// </summary>
        public static bool IsAudioHeadsetConnected
        {
            get { return GetBoolValue("IsAudioHeadsetConnected", true); }
            set
            {
                // Reads with the same default of true as the getter, so on a fresh store setting
                // true counts as no change: nothing is written and no event fires.
                var beforeValue = GetBoolValue("IsAudioHeadsetConnected", true);
                if (beforeValue != value)
                {
                    SetBoolValue("IsAudioHeadsetConnected", value);
                    // Invoked after the write, so a handler reading the property already sees the
                    // new value; the null-conditional call skips raising when nobody is
                    // subscribed.
                    IsAudioHeadsetConnectedChanged?.Invoke(null, new PropertyChangedEventArgs("IsAudioHeadsetConnected"));
                }
            }
        }
       
        #endregion

        #region IsWindows10 

        /// <summary>
        /// Defaults to false until a value is stored.
        /// </summary>
        public static bool IsWindows10
        {
            get { return GetBoolValue("IsWindows10", false); }
            set { SetBoolValue("IsWindows10", value); }
        }

        #endregion
        
        #region Runtime Platform

        /// <summary>
        /// Empty string when unset.
        /// </summary>
        public static string RuntimePlatform
        {
            get { return GetStringValue("RuntimePlatform", ""); }
            set { SetStringValue("RuntimePlatform", value); }
        }

        #endregion

        #region Phone Model

        /// <summary>
        /// Empty string when unset.
        /// </summary>
        public static string PhoneModel
        {
            get { return GetStringValue("PhoneModel", ""); }
            set { SetStringValue("PhoneModel", value); }
        }

        #endregion

        #region Monitoring Regions
        /// <summary>
        /// Kept as one string; this class does not parse its contents.
        /// </summary>
        public static string MonitoringRegions
        {
            get { return GetStringValue("MonitoringRegions", string.Empty); }
            set { SetStringValue("MonitoringRegions", value); }
        }
        #endregion

        #region  Ranging Interval

        /// <summary>
        /// Long-typed, with a default of 191 when unset.
        /// </summary>
        public static long RangingInterval
        {
            get { return Settings.GetLongValue("RangingInterval", 191); }
            set { Settings.SetLongValue("RangingInterval", value); }
        }
        #endregion

        #region Accelerometer Interval

        /// <summary>
        /// Int-typed, with a default of 200 when unset.
        /// </summary>
        public static int AccelerometerInterval
        {
            get { return Settings.GetIntValue("AccelerometerInterval", 200); }
            set { Settings.SetIntValue("AccelerometerInterval", value); }
        }
        #endregion

        #region Is Ranging

        /// <summary>
        /// Defaults to true, unlike the neighbouring flags, which default to false.
        /// </summary>
        public static bool IsRanging
        {
            get { return Settings.GetBoolValue("IsRanging", true); }
            set { Settings.SetBoolValue("IsRanging", value); }
        }
        #endregion

        #region Is On Guide Page

        public static bool IsGuidePageActive
        {
            get { return Settings.GetBoolValue("IsGuidePageActive", false); }
            set { Settings.SetBoolValue("IsGuidePageActive", value); }
        }
        #endregion


        #region Is Collecting Data

        public static bool IsCollectingData
        {
            get { return Settings.GetBoolValue("IsCollectingData", false); }
            set { Settings.SetBoolValue("IsCollectingData", value); }
        }
        #endregion

        #region Is OmnichannelApp

        public static bool IsOrganizationApp
        {
            get { return Settings.GetBoolValue("IsOrganizationApp", false); }
            set { Settings.SetBoolValue("IsOrganizationApp", value); }
        }
        #endregion

        #region Device Id
        /// <summary>
        /// Read-only and lazily created: the first read generates a GUID and stores it, and every
        /// later read returns that stored string.
        /// </summary>
        public static string DeviceId
        {
            get
            {
                string key = "DeviceId";
                // An absent key yields the string form of Guid.Empty, which the next check treats
                // as unset.
                string g = GetStringValue(key, Guid.Empty.ToString());
                // A stored empty string is also treated as unset, so either case leads to a fresh
                // id.
                if (Guid.Empty.ToString().Equals(g) || string.Empty.Equals(g))
                {
                    g = Guid.NewGuid().ToString();
                    // Writes under the literal key, which matches the local key variable.
                    Settings.SetStringValue("DeviceId", g);
                }
                return g;
            }
        }
        #endregion

        #region Guide Language Selected Id
        /// <summary>
        /// The caller supplies the full key. A stored 0 or an absent key maps to null, so an id of
        /// 0 cannot be told apart from no selection. For example, stored 5 returns 5, and an absent
        /// key returns null.
        /// </summary>
        public static int? GetGuideLanguageSelectedId(string key)
        {
            int? val = Settings.GetIntValue(key, 0);
            return val == 0 ? null : val;
        }

        /// <summary>
        /// A null value is written as 0, and `value is int` is true only when the nullable has a
        /// value.
        /// </summary>
        public static void SetGuideLanguageSelectedId(string key, int? value)
        {
            int val = 0;
            if (value is int)
                val = (int)value;
            Settings.SetIntValue(key, val);
        }
        #endregion

        #region Device Language Selected Id

        /// <summary>
        /// Same 0-to-null mapping as the language helpers, but under a fixed key.
        /// </summary>
        public static int? DeviceLanguageSelectedId
        {
            get
            {
                int? val = Settings.GetIntValue("DeviceLanguageSelectedId", 0);
                return val == 0 ? null : val;
            }
            set
            {
                int val = 0;
                if (value is int)
                    val = (int)value;
                Settings.SetIntValue("DeviceLanguageSelectedId", val);
            }
        }
        #endregion

        #region Device Language Selected ISO

        /// <summary>
        /// Falls back to "en" when the key is absent.
        /// </summary>
        public static string DeviceLanguageSelectedIsoCode
        {
            get
            {
                return Settings.GetStringValue("DeviceLanguageSelectedIsoCode", "en");
            }
            set
            {
                string val = "en";
                // Only strings of two or more characters are kept: null or "d" stores "en", while
                // "de" is stored unchanged. The null check short-circuits before Length is read.
                if (value != null && (value as string).Length > 1)
                    val = (string)value;
                Settings.SetStringValue("DeviceLanguageSelectedIsoCode", val);
            }
        }
        #endregion

        #region App Config Selected Id

        /// <summary>
        /// Uses the 0-to-null mapping, so setting null and setting 0 store the same value.
        /// </summary>
        public static int? AppConfigSelectedId
        {
            get
            {
                int? val = Settings.GetIntValue("AppConfigSelectedId", 0);
                return val == 0 ? null : val;
            }
            set
            {
                int val = 0;
                if (value is int)
                    val = (int)value;
                Settings.SetIntValue("AppConfigSelectedId", val);
            }
        }
        #endregion

        #region Nearby Venue ID

        /// <summary>
        /// Absent or 0 reads as null; any other int round-trips unchanged.
        /// </summary>
        public static int? NearbyVenueId
        {
            get
            {
                int? val = Settings.GetIntValue("NearbyVenueId", 0);
                return val == 0 ? null : val;
            }
            set
            {
                int val = 0;
                if (value is int)
                    val = (int)value;
                Settings.SetIntValue("NearbyVenueId", val);
            }
        }
        #endregion

        #region Mobile Display ID

        /// <summary>
        /// Stored under the key NearbyDisplayId, with the same 0-to-null mapping.
        /// </summary>
        public static int? NearbyDisplayId
        {
            get
            {
                int? val = Settings.GetIntValue("NearbyDisplayId", 0);
                return val == 0 ? null : val;
            }
            set
            {
                int val = 0;
                if (value is int)
                    val = (int)value;
                Settings.SetIntValue("NearbyDisplayId", val);
            }
        }
        #endregion      
        
        #region App Config Version
        /// <summary>
        /// A version of 0 cannot be stored as such; it reads back as null.
        /// </summary>
        public static int? AppConfigVersion
        {
            get
            {
                int? val = Settings.GetIntValue("AppConfigVersion", 0);
                return val == 0 ? null : val;
            }
            set
            {
                int val = 0;
                if (value is int)
                    val = (int)value;
                Settings.SetIntValue("AppConfigVersion", val);
            }
        }
        #endregion
        
        #region App Config Last Updated
        /// <summary>
        /// The getter never returns null: an absent key comes back as DateTime.MinValue, so callers
        /// must treat MinValue as never updated.
        /// </summary>
        public static DateTime? AppConfigLastUpdated
        {
            get
            {
                DateTime? val = Settings.GetDateValue("AppConfigLastUpdated", DateTime.MinValue);

                return val;
            }
            set
            {
                // Assigning null leaves the stored date untouched, so the value cannot be cleared
                // through this property.
                if (value != null && value.HasValue)
                {
                    // Written through SetDateValue, the plugin's DateTime overload, not the
                    // tick-based SetDateTime.
                    DateTime val = (DateTime)value;
                    Settings.SetDateValue("AppConfigLastUpdated", val);
                }
            }
        }
        #endregion

        #region App Package Name
        /// <summary>
        /// Empty string when unset.
        /// </summary>
        public static string AppPackageName
        {
            get { return GetStringValue("AppPackageName", ""); }
            set { SetStringValue("AppPackageName", value); }
        }
        #endregion

        #region Guide Audience Selected Id
        /// <summary>
        /// Same scheme as the guide language helpers: a caller-supplied key, with 0 mapped to null
        /// on read.
        /// </summary>
        public static int? GetGuideAudienceSelectedId(string key)
        {
            int? val = Settings.GetIntValue(key, 0);
            return val == 0 ? null : val;
        }
        /// <summary>
        /// Null is written as 0.
        /// </summary>
        public static void SetGuideAudienceSelectedId(string key, int? value)
        {
            int val = 0;
            if (value is int)
                val = (int)value;
            Settings.SetIntValue(key, val);
        }
        #endregion
        
        #region General Settings 
        /// <summary>
        /// Calls AppSettings directly instead of the typed helpers; returns "GeneralSettings_file"
        /// when the key is absent.
        /// </summary>
        public static string GeneralSettings
        {
            get { return AppSettings.GetValueOrDefault("GeneralSettings", "GeneralSettings_file"); }
            set { AppSettings.AddOrUpdateValue("GeneralSettings", value); }
        }
        #endregion


        #region Check/Replace Old Settings

        /// <summary>
        /// Appends the id with no separator, so key "Lang" with id "7" gives "Lang7". A null id
        /// returns the key unchanged.
        /// </summary>
        public static string SuffixPreferenceKey(string key, string id = null)
        {
            if (id != null)
                return key + id;
            return key;
        }

        /// <summary>
        /// Works in two phases: obsolete keys are deleted on every call, then values are migrated
        /// only when the flag key is not yet true or forceCheck is set.
        /// </summary>
        public static void ReplaceOldSettings(string idSuffix = null, bool forceCheck = false)
        {

            // Each removal is guarded by Contains and runs whether or not the migration flag is
            // set, so these keys are cleared even when phase two is skipped.
            if (CrossSettings.Current.Contains("geo_map_start_position_latlng"))
                CrossSettings.Current.Remove("geo_map_start_position_latlng");

            if (CrossSettings.Current.Contains("OnGuideUseImageFilterKey"))
                CrossSettings.Current.Remove("OnGuideUseImageFilterKey");
            if (CrossSettings.Current.Contains("settingsPageShowGuideCardLayoutOptionKey"))
                CrossSettings.Current.Remove("settingsPageShowGuideCardLayoutOptionKey");
            if (CrossSettings.Current.Contains("settingsPageShowGuideThemeOptionKey"))
                CrossSettings.Current.Remove("settingsPageShowGuideThemeOptionKey");
            if (CrossSettings.Current.Contains("settingsPageShowGuideImageFilterOptionKey"))
                CrossSettings.Current.Remove("settingsPageShowGuideImageFilterOptionKey");
            if (CrossSettings.Current.Contains("settingsPageShowGuideIntroOptionKey"))
                CrossSettings.Current.Remove("settingsPageShowGuideIntroOptionKey");
            if (CrossSettings.Current.Contains("settingsPageShowGuideTitleBarOptionKey"))
                CrossSettings.Current.Remove("settingsPageShowGuideTitleBarOptionKey");
            if (CrossSettings.Current.Contains("Color_Accent_Key"))
                CrossSettings.Current.Remove("Color_Accent_Key");
            if (CrossSettings.Current.Contains("Color_Primary_Key"))
                CrossSettings.Current.Remove("Color_Primary_Key");
            if (CrossSettings.Current.Contains("Color_PrimaryDark_Key"))
                CrossSettings.Current.Remove("Color_PrimaryDark_Key");
            if (CrossSettings.Current.Contains("Color_MainMenu_Key"))
                CrossSettings.Current.Remove("Color_MainMenu_Key");
            if (CrossSettings.Current.Contains("Color_WindowBackground_Key"))
                CrossSettings.Current.Remove("Color_WindowBackground_Key");
            if (CrossSettings.Current.Contains("Color_NavBarTitle_Key"))
                CrossSettings.Current.Remove("Color_NavBarTitle_Key");

            // The beacon keys are discarded outright; none of their values are carried to a new
            // key.
            if (CrossSettings.Current.Contains("Beacon_Region_enter_message_key"))
                CrossSettings.Current.Remove("Beacon_Region_enter_message_key");
            if (CrossSettings.Current.Contains("Beacon_Region_enter_title_key"))
                CrossSettings.Current.Remove("Beacon_Region_enter_title_key");
            if (CrossSettings.Current.Contains("Beacon_Region_exit_title_key"))
                CrossSettings.Current.Remove("Beacon_Region_exit_title_key");
            if (CrossSettings.Current.Contains("Beacon_Region_exit_message_key"))
                CrossSettings.Current.Remove("Beacon_Region_exit_message_key");
            if (CrossSettings.Current.Contains("beacon_region_id_key"))
                CrossSettings.Current.Remove("beacon_region_id_key");
            if (CrossSettings.Current.Contains("beacon_uuid_key"))
                CrossSettings.Current.Remove("beacon_uuid_key");
            if (CrossSettings.Current.Contains("beacon_major_key"))
                CrossSettings.Current.Remove("beacon_major_key");

            // An absent flag reads as false, so the first call on a store triggers migration.
            var replaceSettingsKey = CrossSettings.Current.GetValueOrDefault("ReplaceAndRemoveOldSettingsKey", false);

            // Rerunning with forceCheck does no harm: each branch acts only while its old key
            // still exists, and that key is removed once its value has been copied.
            if (!replaceSettingsKey || forceCheck)
            {
                //to remove
                if (CrossSettings.Current.Contains("Notifications"))
                {
                    // The old value is an int: 1 becomes true, and any other number becomes false.
                    // The default of 1 never applies because Contains has already confirmed the
                    // key exists.
                    bool beaconNotificationValue = CrossSettings.Current.GetValueOrDefault("Notifications", 1) == 1;
                    // The value is read before the removal, so the copy keeps the original
                    // setting.
                    CrossSettings.Current.Remove("Notifications");

                    //the modified previous value  
                    CrossSettings.Current.AddOrUpdateValue("GuideNearbyNotificationsKey", beaconNotificationValue);
                }

                // Vibrate is already a bool and is copied to the new key as it is.
                if (CrossSettings.Current.Contains("Vibrate"))
                {
                    bool beaconVibrateValue = CrossSettings.Current.GetValueOrDefault("Vibrate", true);
                    CrossSettings.Current.Remove("Vibrate");
                    //the modified previous value
                    CrossSettings.Current.AddOrUpdateValue("GuideVibrateNotificationsKey", beaconVibrateValue);
                }

                // The old audio flag is carried to GuideBackgroundPlaybackKey.
                if (CrossSettings.Current.Contains("IsAudioGuideActivated"))
                {
                    bool beaconAutoplayValue = CrossSettings.Current.GetValueOrDefault("IsAudioGuideActivated", true);
                    CrossSettings.Current.Remove("IsAudioGuideActivated");
                    //the modified previous value
                    CrossSettings.Current.AddOrUpdateValue("GuideBackgroundPlaybackKey", beaconAutoplayValue);
                }

                // The old open-guide flag is carried to GuideOpenNotificationsKey.
                if (CrossSettings.Current.Contains("IsOpenGuideActivated"))
                {
                    bool beaconOpenGuidelValue = CrossSettings.Current.GetValueOrDefault("IsOpenGuideActivated", true);
                    CrossSettings.Current.Remove("IsOpenGuideActivated");
                    //the modified previous value
                    CrossSettings.Current.AddOrUpdateValue("GuideOpenNotificationsKey", beaconOpenGuidelValue);
                }

                // Set even when none of the old keys existed, so later calls skip migration unless
                // forceCheck is passed.
                CrossSettings.Current.AddOrUpdateValue("ReplaceAndRemoveOldSettingsKey", true);
            }
        }
        #endregion
    }
}
