/*
 * Shows a 360-degree video item with its title and description, and hands playback to an embedded
 * HTML video view. Tap events from that view come back through PageCallback and hide or show the
 * floating navigation via the item's layout command. Size changes decide portrait or landscape,
 * and the grid is rebuilt on the first allocation and whenever orientation flips. The host's
 * appearing and disappearing calls start or stop playback depending on whether the player is
 * embedded and on the autostart flag, which a fullscreen tap can clear.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LannoLix.Portable;
using LannoLix.Common.Helpers;
using LannoLix.Portable.Views;

using LannoLix.Models;

using Forum.Models;
using Forum.Models.Guide;

namespace LannoLix.BeaconGuide
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GuideDetailViewVideo360 : ContentView, IVpContentViewHelper
	{
		double width;
		double height;

		bool isPortrait;
		GuideViewItem viewItem;


		public bool IsAutoStart { get; private set; }


		public bool Is360VideoPlayerViewEmbedded { get; private set; }

		public GuideDetailViewVideo360(GuideViewItem item)
		{
			viewItem = item;

			Init(item.DisplayContent);
		}

		/// <summary>
		/// Without a view item, viewItem stays null, so every navigation show or hide call is
		/// skipped by the null-conditional.
		/// </summary>
		public GuideDetailViewVideo360(GuideDisplayContent guideContent)
		{
			Init(guideContent);
		}

		void Init(GuideDisplayContent guideContent)
		{
			InitializeComponent();

			// Content that opens in fullscreen counts as not embedded, which changes the
			// landscape, appearing and disappearing behaviour.
			Is360VideoPlayerViewEmbedded = !(guideContent.OpensContentInFullscreen);

			// For any other content type the labels keep their XAML values and IsAutoStart stays
			// false.
			if (guideContent.GetContent() is Video360Content videoContent) {
				TitleLabel.Text = videoContent.Title;
				DescriptionLabel.Text = videoContent.LongDescription;
				IsAutoStart = videoContent.AutoStart;
			}

			HtmlVideo360View.Init(guideContent, new Command(PageCallback), Is360VideoPlayerViewEmbedded);
		}

		public void PageCallback(object arg)
		{
			if (!(arg is string actionEvent))
				return;

			switch (actionEvent) {
			case "TapActionMediaPlay":				
				// In portrait the navigation stays visible during playback.
				if (!isPortrait)
					viewItem?.LayoutCommand?.Execute("Hide_Floating_Navigation");
				break;
			case "TapActionMediaPause":
				viewItem?.LayoutCommand?.Execute("Show_Floating_Navigation");
				break;
			case "TapActionMediaFullscreen":
				// V360 modals itself into fullscreen, so autostart needs to be temporarily unset just in case
				if (Is360VideoPlayerViewEmbedded && IsAutoStart)
					IsAutoStart = false;
				break;
			}
		}

        bool videoLayoutInitialized;

        internal void UpdateVideoLayout()
        {
            if (!isPortrait)
            {
                ContentGrid.RowDefinitions.Clear();
                // In landscape the video row takes all the height and the second row collapses to
                // zero.
                ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0, GridUnitType.Absolute) });

				// when embedded, the media controller buttons will appear/disappear
				if (Is360VideoPlayerViewEmbedded)
                    viewItem?.LayoutCommand?.Execute("Hide_Floating_Navigation");
            }
            else
            {
                ContentGrid.RowDefinitions.Clear();
                // In portrait the height is split evenly, so 800 units tall gives each row 400.
                ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) });
                ContentGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(0.5, GridUnitType.Star) });

                viewItem?.LayoutCommand?.Execute("Show_Floating_Navigation");
            }
            videoLayoutInitialized = true;
        }

		protected override void OnSizeAllocated(double width, double height)
		{
            base.OnSizeAllocated(width, height);

            // The fields start at zero, so the first real size always passes; repeating the same
            // size, such as 400x800 twice, is ignored.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                bool wasPortrait = isPortrait;

                // A square size counts as landscape.
                isPortrait = height > width;

                // The flag forces the first layout even when isPortrait is still its default
                // false.
                if (!videoLayoutInitialized || (wasPortrait != isPortrait))
                    UpdateVideoLayout();
            }
		}

		// SECTION: IVpContentViewHelper

		public void OnViewDisappearing()
		{
			if (Is360VideoPlayerViewEmbedded) {
				HtmlVideo360View?.EnableAutoStart(false);
				HtmlVideo360View?.OnViewDisappearing();
			}
		}

		public void OnViewAppearing()
		{
			if (Is360VideoPlayerViewEmbedded) {
				HtmlVideo360View?.OnViewAppearing();

				// A fullscreen tap clears IsAutoStart, so returning from fullscreen stops playback
				// instead of restarting it.
				if (IsAutoStart) {
					HtmlVideo360View?.EnableAutoStart(true);
					HtmlVideo360View?.StartPlayback();
				} else
					HtmlVideo360View?.StopPlayback();

			} else {
				HtmlVideo360View?.ShowBigPlaybackButton(true, true);
 			}
		}

		public bool OnNavigateBack()
		{
			// Back navigation is always allowed.
			return true;
		}
	}
}
