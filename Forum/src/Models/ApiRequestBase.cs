using System;

namespace Forum.Models
{
    /// <summary>
    /// What every request to the guide server carries: the device's client id and whether the app
    /// runs in test mode.
    /// </summary>
    public class ApiRequestBase
    {
        public Guid? ClientId { get; set; }
        public bool? Test { get; set; }
    }
}
