namespace Forum.Models
{
    /// <summary>
    /// Guide is 0, so an unset value follows the guide setting.
    /// </summary>
    public enum BackgroundContentNotificationType
    {
        /// <summary>
        /// Follow the guide setting value.
        /// </summary>
        Guide,

        /// <summary>
        /// Play the notification only once for an item.
        /// </summary>
        Once,

        /// <summary>
        /// Let the notification be repeated.
        /// </summary>
        Always
    }
}
