// Stand-in for what the Android platform of Xamarin.Forms does with the pages it shows: they
// are rendered (platform-enabled, so they measure and can show alerts) and their alerts and
// action sheets are put on the screen, here kept in lists for the launcher or a test to answer.
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class HeadlessPlatform
    {
        /// <summary>Alerts shown by DisplayAlert; answer with SetResult and remove them.</summary>
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        /// <summary>Action sheets shown by DisplayActionSheet; answer with SetResult and remove them.</summary>
        public static List<ActionSheetArguments> ActionSheets { get; } = new List<ActionSheetArguments>();

        internal static void Start()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(Alerts, Page.AlertSignalName, (page, alert) => Alerts.Add(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(ActionSheets, Page.ActionSheetSignalName, (page, sheet) => ActionSheets.Add(sheet));
        }

        /// <summary>Renders the element and all it holds, now and when more is added to it.</summary>
        public static void Attach(VisualElement element)
        {
            element.DescendantAdded -= OnDescendantAdded;
            element.DescendantAdded += OnDescendantAdded;
            element.IsPlatformEnabled = true;
            foreach (var descendant in element.Descendants())
            {
                if (descendant is VisualElement visual)
                {
                    visual.IsPlatformEnabled = true;
                }
            }
        }

        static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
            }
        }
    }
}
