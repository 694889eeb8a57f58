using System;
using System.Collections.Generic;

namespace Forum.Models.AppConfig
{
    /// <summary>
    /// The app's runtime configuration as the server sends it: the organisation with its
    /// localizations and venues. Version and LastModified let the app tell whether its stored copy
    /// is current.
    /// </summary>
    public class AppConfiguration
    {
        public int Version { get; set; }
        public DateTime LastModified { get; set; }

        public AppOrganization AppOrganization { get; set; }

        /// <summary>
        /// Set only when the app version that asked must be updated: the update page's texts per
        /// locale.
        /// </summary>
        public List<AppUpdateLocalization> AppUpdateLocalizations { get; set; }
    }
}
