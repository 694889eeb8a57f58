namespace Plugin.CrossNotifications.Abstractions
{
    /// <summary>
    /// The numeric values may be persisted inside saved notifications, so they should stay fixed.
    /// </summary>
    public enum ActionType
    {
        Open=0, // Open app or opens app on tap
        Dismiss=1,
        Destructive=2,
        Custom=3, //Any other custom key you want to use
        NA=4
    }
}
