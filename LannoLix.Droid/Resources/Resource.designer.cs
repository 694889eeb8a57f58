// Resource ids of the app's Resources/ (as aapt generates Resource.designer.cs; kept in the project).
namespace LannoLix.Droid
{
    public partial class Resource
    {
        public partial class Boolean
        {
            public const int app_center_enable_analytics = 0x7f050000;
            public const int app_center_enable_crashes = 0x7f050001;
            public const int app_center_enable_distribution = 0x7f050002;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f0a0000;
            public const int Toolbar = 0x7f0a0001;
            public const int ToolbarDark = 0x7f0a0002;
        }

        public partial class String
        {
            public const int app_secret = 0x7f0c0000;
            public const int app_theme = 0x7f0c0001;
            public const int debugKey = 0x7f0c0002;
        }

        public partial class Style
        {
            public const int AppTheme_Common = 0x7f0d0000;
            public const int AppTheme_Common_Dark = 0x7f0d0001;
            public const int AppTheme_Common_No_Actionbar = 0x7f0d0002;
            public const int LaunchTheme = 0x7f0d0003;
        }
    }
}
