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
        NA=4,
        Foreground=5,
        Clear=6,
        Input=7,
        Tapped=8,
        Unknown=9,
        Completed=10,
        ActionTaken1=11,
        ActionTaken2=12,
        ResponseNone=13
    }
}
