/*
 * Carries what a platform reports when a notification is acted on: id, action identifier and type,
 * notification type, receive time in UTC, and a string map of extras that starts empty.
 */
using System;
using System.Collections.Generic;

namespace Plugin.CrossNotifications.Abstractions
{
    public class CrossPlatformNotificationResponse
    {
        public Dictionary<string, string> ExtraInfo;
        public CrossPlatformNotificationResponse()
        {
            ExtraInfo = new Dictionary<string, string>();
        }

        public string Id { get; set; }

        public string ActionIdentifier { set; get; }
        
        public string ActionTypeName { set; get; }
                
        public ActionType ActionType { set; get; }
                
        public NotificationType Type { set; get; }

        public DateTime ReceivedTimeUtc { set; get; }
    }
}
