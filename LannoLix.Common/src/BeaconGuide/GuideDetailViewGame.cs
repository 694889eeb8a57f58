/*
 * Shows a guide item's game as an HTML game view and passes each action the game reports to the
 * item's tap command.
 */
using LannoLix.Common.Models;
using LannoLix.Portable;
using LannoLix.Portable.Views;
using Xamarin.Forms;

namespace LannoLix.BeaconGuide
{
    public partial class GuideDetailViewGame : ContentView
    {
        GuideViewItem guideViewItem;
        public GuideDetailViewGame()
        {
            guideViewItem = new GuideViewItem();
        }

        /// <summary>
        /// A null item is replaced by an empty one; Content is set only when the item has game
        /// data, otherwise the view stays blank.
        /// </summary>
        public GuideDetailViewGame(GuideViewItem guideViewItem){
            if (guideViewItem == null)
            {
                guideViewItem = new GuideViewItem();
            }
            this.guideViewItem = guideViewItem;

            GameData game = guideViewItem.GameData;

            if (game != null)
            {
                Content = new HtmlGameView(GamePlayCallback, game, guideViewItem.PageBackgroundImage, guideViewItem.PageBackgroundColor);
            }
        }

        /// <summary>
        /// Does nothing when the item has no tap command.
        /// </summary>
        void GamePlayCallback(object action)
        {
            guideViewItem?.TapCommand?.Execute(action);
        }
    }
}
