namespace Forum.Models.AppConfig
{
    /// <summary>
    /// How a page shows in the main menu. A null Priority lets the app choose one by page type.
    /// </summary>
    public class MenuItemConfig
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public string TitleColor { get; set; }
        public string IconColor { get; set; }

        public MenuItemPriority? Priority { get; set; }
        public int Order { get; set; }
    }
}
