/*
 * Chooses a page template for each guide item by its page type and view type, and keeps the most
 * recently built details, map and consumable pages so that later state calls can be forwarded to
 * them. Durable Detail items replace the tracked details page, consumable items replace the map or
 * consumable page, and items of any other page type become consumable pages.
 */
using LannoLix.Common.BeaconGuide;
using LannoLix.Portable;
using Xamarin.Forms;

namespace LannoLix.BeaconGuide
{
    public class GuidePageTemplateSelector : DataTemplateSelector
    {
        private GuideContentPage consumablePage;
        private GuideContentPage detailsPage;
        private GuideContentPage mapPage;

        /// <summary>
        /// Placeholder pages let state updates that arrive before any template is built still reach
        /// a details page and a consumable page; mapPage stays null until a Map view is built.
        /// </summary>
        public GuidePageTemplateSelector()
        {
            consumablePage = new GuideContentPage(new GuideViewItem());
            detailsPage = new GuideContentPage(new GuideViewItem() { PageType = GuidePageType.Durable });
        }

        /// <summary>
        /// Only a close can pass force through; the shown and hidden calls always pass false.
        /// </summary>
        public void GuideContentClosed(bool force = false)
        {
            UpdateGuideDetailsState(GuideDetailState.Closed, force);
        }

        public void GuideContentDisplayed()
        {
            UpdateGuideDetailsState(GuideDetailState.Shown, false);
        }

        public void GuideContentHidden()
        {
            UpdateGuideDetailsState(GuideDetailState.Hidden, false);
        }

        public void UpdateGuideDetailsState(GuideDetailState state, bool force = false)
        {
            detailsPage?.UpdateGuideState(state, force);
        }

        /// <summary>
        /// The consumable and map pages both receive content updates, while the details page is
        /// reached only through UpdateGuideDetailsState.
        /// </summary>
        public void UpdateGuideConsumablePage(GuideDetailState state)
        {
            consumablePage?.UpdateGuidePageContent(state);
            mapPage?.UpdateGuidePageContent(state);
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws if the item is not a GuideViewItem.
            var guideViewItem = (GuideViewItem)item;

            switch (guideViewItem.PageType)
            {
                case GuidePageType.Durable:
                    // The field is assigned inside the factory, so it changes when the template is
                    // instantiated, not when it is selected.
                    return new DataTemplate(() =>
                    {
                        switch (guideViewItem.ViewType)
                        {
                            case GuideViewType.Detail:
                                detailsPage = new GuideContentPage(guideViewItem);
                                return detailsPage;
                            default:
                                return new GuideContentPage(guideViewItem);
                        }
                    });

                case GuidePageType.Consumable:
                    return new DataTemplate(() =>
                    {
                        switch (guideViewItem.ViewType)
                        {
                            case GuideViewType.Map:
                                mapPage = new GuideContentPage(guideViewItem);
                                return mapPage;
                            default:
                                consumablePage = new GuideContentPage(guideViewItem);
                                return consumablePage;
                        }
                    });

                // Page types not matched above are built and tracked as consumable pages.
                default:
                    return new DataTemplate(() =>
                    {
                        consumablePage = new GuideContentPage(guideViewItem);
                        return consumablePage;
                    });
            }
        }
    }
}
