/*
 * Models a local or push notification: its content, schedule, action buttons, extra string data
 * and flags that control how it is shown and kept. The Set and Add methods return the same
 * instance for chaining. A copy can be saved to and read back from GrossPlatformNotificationStore
 * under a key made of the notification type name followed by the id, such as Push7 for type Push
 * and id 7. IsValid consults that saved copy to decide whether the notification should still be
 * used.
 */
using System;
using System.Collections.Generic;
using Plugin.CrossNotifications;
using Plugin.CrossNotifications.Abstractions;
using Plugin.CrossNotifications.Abstractions.Helpers;

namespace Plugin.CrossNotifications
{
    public class BaseNotification
    {
        /// <summary>
        /// Flags default to auto-cancel on, one-shot off, persistence on and saved-copy checking
        /// on; LastTriggeredAction stays NA until something records a triggered action.
        /// </summary>
        public bool IsAutoCancel = true;
        public bool IsOneShot = false;
        public bool IsPersistent = true;
        public bool CheckPersistentData = true;
        public ActionType LastTriggeredAction = ActionType.NA;

        /// <summary>
        /// Chosen by a call with no arguments; the optional-argument constructor is picked only
        /// when an argument is passed, though both leave Id 0 and type Default when nothing is
        /// given.
        /// </summary>
        public BaseNotification() { }

        public BaseNotification(int id = 0, NotificationType type = NotificationType.Default)
        {
            Id = id;
            this.NotificationType = type;
        }
        
        /// <summary>
        /// ID of notification, should be distict no duplicates
        /// </summary>
        public virtual int Id { get; set; }

        public virtual string Title { get; set; }

        public virtual string Body { get; set; }

        public virtual string Icon { get; set; }

        public virtual NotificationType NotificationType { get; set; }

        public virtual DateTime NotifyTime { get; set; }

        /// <summary>
        /// Actions are keyed by each action's Action string, so a standard action's key is its
        /// ActionType name and a custom action's key is its identifier.
        /// </summary>
        public virtual SerializableDictionary<string,CrossPlatformNotificationAction> Actions { get; set; }
        public virtual SerializableDictionary<string, string> Extra { get; set; }
        
        public bool StackActivity { get; set; }

        /// <summary>
        /// Set only inside the assembly, through SetLastTriggeredActionTimeUtc.
        /// </summary>
        public virtual DateTime ReceivedTimeUtc { get; internal set; }

       
        public int IconAsInt()
        {
            int icon;
            int.TryParse(Icon, out icon);
            return icon;
        }

        /// <summary>
        /// Generates Key for redundancy
        /// </summary>
        /// <returns></returns>
        public string IdAsString()
        {
            // Same key shape the persistence methods use, e.g. Default3 for type Default and id 3.
            return NotificationType.ToString() + Id.ToString();
        }
        
        internal BaseNotification AddAction(CrossPlatformNotificationAction actionModel)
        {
            // Creates the map on first use; an action with an existing key replaces the old one.
            if (Actions == null)
                Actions = new SerializableDictionary<string, CrossPlatformNotificationAction>() { { actionModel.Action, actionModel } };
            else if (Actions.ContainsKey(actionModel.Action))
                Actions[actionModel.Action] = actionModel;
            else
                Actions.Add(actionModel.Action, actionModel);

            return this;
        }

        public BaseNotification RemoveAction(string action)
        {
            if (Actions == null)
                return this;
            else
            {
                if (Actions.ContainsKey(action))
                {
                    Actions.Remove(action);
                }
                return this;
            }
        }

        public CrossPlatformNotificationAction GetAction(string action)
        {
            // Returns null both when no actions exist and when the key is missing.
            if (Actions == null)
                return null;
            else if (Actions.ContainsKey(action))
                return Actions[action];
            else return null;
        }

        internal BaseNotification AddAction(string label, ActionType actionType, bool foreground=false)
        {
            return AddAction(new CrossPlatformNotificationAction()
                .SetActionType(actionType, foreground)
                .SetLabel(label)
                );
        }


        public void SetLastTriggeredActionTimeUtc()
        {
            ReceivedTimeUtc = DateTime.UtcNow;
        }

        public BaseNotification AddDismissAction(string label)
        {
            return AddAction(label, ActionType.Dismiss, false);
        }

        public BaseNotification AddDestructiveAction(string label)
        {
            return AddAction(label, ActionType.Destructive, false);
        }

        public BaseNotification AddCustomAction(string label, string actionIdentifier, bool foreground=true)
        {
            return AddAction(new CrossPlatformNotificationAction().SetCustomActionType(actionIdentifier, foreground).SetLabel(label));
        }

        public BaseNotification SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public BaseNotification SetBody(string body)
        {
            Body = body;
            return this;
        }

        public BaseNotification SetIcon(string icon)
        {
            Icon = icon;
            return this;
        }

        public BaseNotification SetIsOneShot(bool isOneShot=true)
        {
            IsOneShot = isOneShot;
            return this;
        }
        
        public BaseNotification SetIsPersistent(bool persistent)
        {
            IsPersistent = persistent;
            return this;
        }

        public BaseNotification SetCheckPersistentData(bool check)
        {
            CheckPersistentData = check;
            return this;
        }

        public BaseNotification SetNotifyTime(DateTime notifyTime)
        {
            this.NotifyTime = notifyTime;
            return this;
        }

        public BaseNotification SetNotifyTime(TimeSpan notifyTime)
        {
            // Offsets from local time: a TimeSpan of 90 seconds gives now plus 90 seconds.
            this.NotifyTime = DateTime.Now.AddSeconds(notifyTime.TotalSeconds);
            return this;
        }

        public bool IsScheduled()
        {
            // Compares against local now, so a NotifyTime left at its default value is never
            // scheduled.
            return NotifyTime> DateTime.Now;
        }

        public DateTime GetScheduledTime()
        {
            return NotifyTime;
        }

        public BaseNotification GetPersistentBaseNotification()
        {
            var key = string.Format("{0}{1}", NotificationType, Id);
            return GrossPlatformNotificationStore.DeserializeAndRetunBaseNotificationData(key);
        }

        public string SerializeAndSaveIfPersistentBaseNotification()
        {
            return GrossPlatformNotificationStore.SerializeAndSaveIfPersistentBaseNotification(this);
        }        

        public string SerializeBaseNotification()
        {
            return GrossPlatformNotificationStore.SerializeLocalNotification(this);            
        }

        public void ClearPersistentBaseNotification()
        {
            var key = string.Format("{0}{1}", NotificationType, Id);
            GrossPlatformNotificationStore.ClearValue(key);
        }

        public bool IsValid()
        {
            // With checking off, or with no saved copy, the notification counts as valid.
            if(CheckPersistentData)
            {
                var persist = GetPersistentBaseNotification();
                if(persist!=null)
                {
                    // A saved copy makes it invalid when its last action was Destructive, or when
                    // it is one-shot and its last action is Open or still NA; a one-shot whose
                    // last action was Dismiss stays valid.
                    if (persist.LastTriggeredAction == ActionType.Destructive || 
                        (persist.IsOneShot && persist.LastTriggeredAction==ActionType.Open) ||
                        (persist.IsOneShot && persist.LastTriggeredAction == ActionType.NA))
                        return false;
                }
            }
            return true;
        }

        public BaseNotification AddExtra(string key, string value)
        {
            // Same create, replace or add pattern as the action map.
            if (Extra == null)
                Extra = new SerializableDictionary<string,string>() { { key, value } };
            else if (Extra.ContainsKey(key))
                Extra[key] = value;
            else
                Extra.Add(key, value);
            return this;
        }

        public string GetExtra(string key)
        {
            if (Extra == null)
            {
                // Missing extras read as an empty string rather than null, so callers cannot tell
                // an absent key from an empty value.
                return string.Empty;
            }
            else if (Extra.ContainsKey(key))
                return Extra[key];
            else return string.Empty;
        }

        public BaseNotification RemoveExtra(string key)
        {
            if (Extra == null)
                return this;
            else
            {
                if(Extra.ContainsKey(key))
                {
                    Extra.Remove(key);
                }
            return this;
            }
        }

        public bool IsLastTriggeredActionForeground()
        {
            // Looks up the action whose key is the last action's enum name: after Dismiss fires on
            // a notification built with AddDismissAction this finds that action and returns false;
            // when no action matches it returns true.
            var action = GetAction(LastTriggeredAction.ToString());
            if (action != null)
                return action.IsForeground;
            else return true;
        }





    }
}
