/*
 * Wraps a GuideViewItem in a layout content view and hands the item to the base class as its
 * VPLayoutViewModel, putting an empty GuideViewItem in place of a null one.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LannoLix.Portable;

namespace LannoLix.BeaconGuide
{
    public class GuideMainView : VPLayoutContentView
	{
        //#===========================================#

        private GuideViewItem guideViewItem;

        //#===========================================#

        public GuideMainView () : base()
		{
            guideViewItem = new GuideViewItem();
        }

        public GuideMainView(GuideViewItem guideViewItem) : base(CreateGuideViewType(guideViewItem))
        {
            // With null input, the base gets the empty item made in CreateGuideViewType, and this
            // line makes a second, separate one for the field.
            if( guideViewItem == null ) guideViewItem = new GuideViewItem();

            this.guideViewItem = guideViewItem;
        }

        static VPLayoutViewModel CreateGuideViewType(GuideViewItem guideViewItem)
        {
            if( guideViewItem == null ) guideViewItem = new GuideViewItem();

            return guideViewItem;
        }
    }
}
