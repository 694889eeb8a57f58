/*
 * A Xamarin.Forms content view that sizes a thumbnail frame, a text frame and a background image
 * from a VPLayoutViewModel whenever its allocated size really changes. Construction binds a view
 * model, or a placeholder when none is given, then tints embedded icons and runs any pending
 * tap-action animations. OnSizeAllocated stores the last nonzero size, updates safe-area margins
 * and calls RevalidateLayout, which applies either landscape or portrait rules. When this view
 * supplies the model's LayoutCommand, that command replays RevalidateLayout with the stored size,
 * so it does nothing until a size has been allocated.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LannoLix.Util.Helpers;

namespace LannoLix.Portable
	{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VPLayoutContentView : ContentView
		{
		/// <summary>
		/// Last size accepted by OnSizeAllocated; both stay zero until the first real allocation,
		/// which keeps OnLayoutChanged a no-op until then.
		/// </summary>
		private double width;
		private double height;
        // Used for preventing duplicate animations
        private bool isAnimating;

		/// <summary>
		/// Null whenever BindingContext holds anything other than a VPLayoutViewModel, which is why
		/// each public method checks it first.
		/// </summary>
		protected VPLayoutViewModel ViewModel { get { return BindingContext as VPLayoutViewModel; } }

        public VPLayoutContentView ()
			{
            InitializeComponent ();
            InitViewModel();
			}

        public VPLayoutContentView(VPLayoutViewModel viewModel)
            {
            InitializeComponent();
            InitViewModel(viewModel);
            }


		/// <summary>
		/// BindingContext must be set before ColorThemeViews and AnimateViews run, because both
		/// read ViewModel through it and return early when it is null.
		/// </summary>
		void InitViewModel(VPLayoutViewModel viewModel = null)
			{
            if (viewModel == null) viewModel = MissingViewModel();

            // A LayoutCommand already on the model is kept; only a missing one is replaced by this
            // view's handler.
            if (viewModel?.LayoutCommand == null) viewModel.LayoutCommand = new Command(OnLayoutChanged);

            BindingContext = viewModel;

			ColorThemeViews();
			AnimateViews ();
			}

		/// <summary>
		/// Placeholder text makes a view built without a model visibly show what was not
		/// configured.
		/// </summary>
		private VPLayoutViewModel MissingViewModel()
			{
			return new VPLayoutViewModel
				{
				ContentTitle = "Content Title not set",
				ContentDescription = "Description not set"
				};
			}

		/// <summary>
		/// The command parameter is ignored; the layout is redone from the stored size, and only
		/// once both dimensions are positive.
		/// </summary>
		private void OnLayoutChanged(object s)
			{
            if (width <= 0 || height <= 0) return;
            RevalidateLayout(width, height);
			}
			
		/// <summary>
		/// Only embedded icon sources are tinted, and black is left untinted. The source is taken
		/// off and put back around each transformation change so the image is loaded again with the
		/// tint.
		/// </summary>
		public void ColorThemeViews()
			{
            if (ViewModel == null) return;

            if (ViewModel.ContentTypeImage.IsEmbeddedIconSource())
				{
				Xamarin.Forms.Color contentTextColor = ViewModel.ContentTextColor;
				if (!contentTextColor.Equals(Xamarin.Forms.Color.Black))
					{
					var source = ContentTypeIcon.Source;
					ContentTypeIcon.Source = null;
					ContentTypeIcon.Transformations = new List<FFImageLoading.Work.ITransformation>()
						{
						new FFImageLoading.Transformations.TintTransformation
							{
							HexColor = contentTextColor.GetHexColorString(true),
							EnableSolidColor = true
							}};
					ContentTypeIcon.Source = source;
					}
				}


			// Action i is matched to the XAML element named ContentActionIcon{i}; a transparent
			// action color falls back to the content text color, and a missing element is skipped.
			for (int i = 0; i < ViewModel.TapContentActions.Count; i++)
				{
				var itapAction = ViewModel.TapContentActions [i];

				if (itapAction?.Icon != null && itapAction?.Icon.IsEmbeddedIconSource() == true)
					{
					var foreColor = itapAction.Color.Equals (Xamarin.Forms.Color.Transparent) ? 
						ViewModel.ContentTextColor : itapAction.Color.GetThemeBasedForegroundColor ();

					if (!foreColor.Equals (Xamarin.Forms.Color.Black))
						{
						var icon = this.FindByName<View> (string.Format ("ContentActionIcon{0}", i)) as FFImageLoading.Forms.CachedImage;
						if (icon != null)
							{
							var source = icon.Source;
							icon.Source = null;
							icon.Transformations = new List<FFImageLoading.Work.ITransformation>()
								{
								new FFImageLoading.Transformations.TintTransformation
									{
									HexColor = foreColor.GetHexColorString(true),
									EnableSolidColor = true
									}};
							icon.Source = source;
							}
						}
					}
				}
			}

		/// <summary>
		/// Each action's Animate flag is cleared before its animation starts, so an action animates
		/// once across repeated calls until the flag is set again.
		/// </summary>
		public void AnimateViews()
			{
            if (ViewModel == null) return;

            if (!isAnimating)
                {
                isAnimating = true;

                for (int i = 0; i < ViewModel.TapContentActions.Count; i++)
                    {
                    var itapAction = ViewModel.TapContentActions[i];

                    if (itapAction != null && itapAction.Animate == true)
                        {
                        itapAction.Animate = false;
                        AnimationHelper.AnimateView(this.FindByName<View>(string.Format("ContentAction{0}", i)), itapAction.AnimationType, itapAction.TranslationX, itapAction.TranslationY);
                        }
                    }

                isAnimating = false;
                }
			}

        /// <summary>
        /// Plays the animation view only when the model names an animation file.
        /// </summary>
        public void StartContentAnimation()
            {
            if (ViewModel?.AnimationData?.AnimationFile != null)
                {
                AnimationView.Play();
                }
            }

        /// <summary>
        /// Width greater than height selects landscape; a square size takes the portrait branch.
        /// </summary>
        public void RevalidateLayout(double width, double height)
            {
            if (ViewModel == null) return;

			if (width > height) 
				{ // Landscape layout
                // A ratio of exactly 1.0 counts as unset: at 800x400 it becomes 0.5. Once
                // replaced, it stays for later calls, including after rotation.
                if (ViewModel.ContentLayoutRatio == 1.0) ViewModel.ContentLayoutRatio = height / width;  // Set reasonable default ratio if it has not been set mannually

                // Adjust the frame
                var frameWidth = width / ViewModel.ContentThumbnailLayoutLandscapeSizeRatio;
                // Example at 800x400 with a size ratio of 2 and layout ratio 0.5: width 400,
                // height 400 / 0.5 = 800.
                var frameHeight = frameWidth / ViewModel.ContentLayoutRatio;
				ThumbnailFrame.WidthRequest = frameWidth;
				ThumbnailFrame.HeightRequest = frameHeight;

				// Padding is set only when both borders have horizontal thickness, and the side
				// facing the text frame (right) gets zero.
				if (ViewModel.ContentThumbnailBorderWidth.HorizontalThickness > 0 && ViewModel.ContentFrameBorderWidth.HorizontalThickness > 0)
					ThumbnailFrame.Padding = new Thickness(ViewModel.ContentThumbnailBorderWidth.Left, ViewModel.ContentThumbnailBorderWidth.Top, 0, ViewModel.ContentThumbnailBorderWidth.Bottom);

				// Adjust the textframe
				var textFrameWidth = width / ViewModel.ContentFrameLayoutLandscapeSizeRatio;
				var textFrameHeight = textFrameWidth / ViewModel.ContentLayoutRatio;
				ContentFrame.WidthRequest = textFrameWidth;
				ContentFrame.HeightRequest = textFrameHeight;

				// Adjust Stack Layout
				ContentStack.Orientation = ViewModel.LanscapeLayoutOrientation;		
				
				if (ViewModel.ShowBackgroundImage)
					{
                    // The background is reloaded only when its downsample width changes. Landscape
                    // downsamples by width with height 0, and the crop is built from the current
                    // width and height.
                    if (PageBackgroundImage.DownsampleWidth != width)
                        {
                        var pageBackgroundImageSource = PageBackgroundImage.Source;
				        PageBackgroundImage.Source = null;
					    PageBackgroundImage.DownsampleHeight = 0;
					    PageBackgroundImage.DownsampleWidth = width;	
					    PageBackgroundImage.Transformations = new List<FFImageLoading.Work.ITransformation>()
						    {
						    new FFImageLoading.Transformations.CropTransformation(1, 0, 0, width, height)
						    };
					        PageBackgroundImage.Source = pageBackgroundImageSource;
                        }
                    }
				else
					PageBackgroundImage.Source = null;

                // Hiding the thumbnail clears its source; otherwise it is downsampled to the text
                // frame's width.
                if (!ViewModel.ShowContentThumbnail)
                    {
                    ThumbnailImage.Source = null;
                    }
                else
                    {
				    ThumbnailImage.DownsampleWidth = textFrameWidth;
                    }
                }
			else 
				{ // Portrait Layout
                // Portrait uses width / height as the default: at 400x800 it becomes 0.5.
                if (ViewModel.ContentLayoutRatio == 1.0) ViewModel.ContentLayoutRatio = width / height;  // Set reasonable default ratio if it has not been set mannually

                // Adjust the frame
                var frameWidth = width / ViewModel.ContentThumbnailLayoutRatioPortraitSizeRatio;
                var frameHeight = frameWidth / ViewModel.ContentLayoutRatio;
				ThumbnailFrame.WidthRequest = frameWidth;
				ThumbnailFrame.HeightRequest = frameHeight;

				// In portrait the bottom padding is zeroed instead, and both borders must have
				// vertical thickness.
				if (ViewModel.ContentThumbnailBorderWidth.VerticalThickness > 0 && ViewModel.ContentFrameBorderWidth.VerticalThickness > 0)
					ThumbnailFrame.Padding = new Thickness(ViewModel.ContentThumbnailBorderWidth.Left, ViewModel.ContentThumbnailBorderWidth.Top, ViewModel.ContentThumbnailBorderWidth.Right, 0);
				
				// Adjust the textframe
				var textFrameWidth = width / ViewModel.ContentFrameLayoutRatioPortraitSizeRatio;
				var textFrameHeight = textFrameWidth / ViewModel.ContentLayoutRatio;
				ContentFrame.WidthRequest = textFrameWidth;
				ContentFrame.HeightRequest = textFrameHeight;

				// Adjust Stack Layout
				ContentStack.Orientation = ViewModel.PortraitLayoutOrientation;

				if (ViewModel.ShowBackgroundImage)
					{
                    // Portrait downsamples the background by height with width 0, and reloads only
                    // when that height changes.
                    if (PageBackgroundImage.DownsampleHeight != height)
                        {
                        var pageBackgroundImageSource = PageBackgroundImage.Source;
					    PageBackgroundImage.Source = null;
					    PageBackgroundImage.DownsampleHeight = height;
					    PageBackgroundImage.DownsampleWidth = 0;	
					    PageBackgroundImage.Transformations = new List<FFImageLoading.Work.ITransformation>()
						    {
						    new FFImageLoading.Transformations.CropTransformation(1, 0, 0, width, height)
						    };
					        PageBackgroundImage.Source = pageBackgroundImageSource;
                        }
                    }
				else
					PageBackgroundImage.Source = null;

                if (!ViewModel.ShowContentThumbnail)
                    {
                    ThumbnailImage.Source = null;
                    }
                else
                    {
				    ThumbnailImage.DownsampleWidth = textFrameWidth;
                    }
			    }
			}

		/// <summary>
		/// IsLandscape is refreshed on every call, before UpdateSafeAreaInsets reads it. Zero sizes
		/// and unchanged sizes skip the relayout.
		/// </summary>
		protected override void OnSizeAllocated (double width, double height)
			{ // Set the Layout whenever the size of the content ViewView changes or the device rotates.
			base.OnSizeAllocated (width, height);

            IsLandscape = width > height;

			if (width > 0 && height > 0 && (Math.Abs(this.width - width) > double.Epsilon || Math.Abs(this.height - height) > double.Epsilon)) 
				{ // Don't do anything unless there's actually been a change in the height/width of the ViewView
				this.width = width;
				this.height = height;

                UpdateSafeAreaInsets();
				RevalidateLayout(width, height);
				}
			}

		/// <summary>
		/// Reflects the most recent allocation, even one with zero size.
		/// </summary>
		public bool IsLandscape { get; private set; }

		/// <summary>
		/// Update layout inset values for new orientation.
		/// </summary>
		private void UpdateSafeAreaInsets()
			{
            VPLayoutViewModel vm = ViewModel;
			// Without a safe-area offset the stack's margin is left as it is.
			if (vm != null && vm.HasSafeAreaOffset)
				{
				var newInset = vm.ContentSafeAreaOffsetPortrait;
				if (IsLandscape)
					{
                    newInset = vm.ContentSafeAreaOffsetLandscape;
					}
				ContentStack.Margin = newInset;
				}
			}
		}
	}
