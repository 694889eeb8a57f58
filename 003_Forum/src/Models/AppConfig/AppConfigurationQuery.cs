using System;

namespace Forum.Models.AppConfig
{
    /// <summary>
    /// Asks for the app configuration of a package; Version and LastModified describe the copy the
    /// app already has.
    /// </summary>
    public class AppConfigurationQuery : ApiRequestBase
    {
        public string PackageName { get; set; }
        public int? Version { get; set; }
        public DateTime? LastModified { get; set; }
    }
}
