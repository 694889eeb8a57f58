using System;

namespace Forum.Models.AppConfig
{
    /// <summary>
    /// Asks for the app configuration of a package; Version is the app's version code, LastModified
    /// that of the copy the app already has.
    /// </summary>
    public class AppConfigurationQuery : ApiRequestBase
    {
        public string PackageName { get; set; }
        public int? Version { get; set; }
        public DateTime? LastModified { get; set; }
    }
}
