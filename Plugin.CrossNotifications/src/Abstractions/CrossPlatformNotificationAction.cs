/*
 * Describes one button or response on a notification: a label, an action string that serves as its
 * key, an ActionType, an icon and whether it brings the app forward. The Set methods return the
 * same instance so calls can be chained.
 */
using System;

namespace Plugin.CrossNotifications.Abstractions
{
    public class CrossPlatformNotificationAction
    {
        public CrossPlatformNotificationAction(){ }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, not this one, so Action
        /// stays null until a Set method runs.
        /// </summary>
        public CrossPlatformNotificationAction(ActionType type=ActionType.Open)
        {
            Action = type.ToString();
            ActionType = type;
        }

        public string Label { get; set; }

        public string Action {get; set;}

        public string Icon { get; set; }

        public int IconAsInt()
        {
            int icon = 0;
            // TryParse leaves 0 when Icon is null or not an integer.
            int.TryParse(Icon, out icon);
            return icon;
        }

        public ActionType ActionType { get; set; }

        bool _isForeground;
        public bool IsForeground { get => _isForeground; set => _isForeground = value; }

        CrossPlatformNotificationAction SetActionType(string name,ActionType type, bool foreground=false)
        {
            Action = name;
            ActionType = type;
            _isForeground = foreground;
            return this;
        }

        public CrossPlatformNotificationAction SetLabel(string label)
        {
            Label = label;
            return this;
        }

        public CrossPlatformNotificationAction SetActionType(ActionType actionType, bool foreground = false)
        {
            SetActionType(actionType.ToString(), actionType, foreground);
            return this;
        }

        /// <summary>
        /// Uses the caller's identifier as Action but marks the type Custom; here foreground
        /// defaults to true, unlike the standard SetActionType.
        /// </summary>
        public CrossPlatformNotificationAction SetCustomActionType(string actioIdentifier, bool foreground = true)
        {
            SetActionType(actioIdentifier, ActionType.Custom, foreground);
            return this;
        }

    }
}
