using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Transformations;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable
{
	public partial class FloatingNavigationView : Grid
	{
        //Timer used to hide the page action bar after some milliseconds      
        IntervalTimer ToggleActionBarTimer;

        //indicates is this view currently animating
        bool isAnimating;

        //caches view size
        double width;
        double height;
        bool isLandscape;

        //state of navigation and page action bar
        bool isNavigationVisible;
        bool isTogglingActionBar;

        //workaround to toggle action bar on initialization and update
        bool hasToggeledPageActionBarOnStart;
        
        public static string FloatingNavigationContentViewName = "FloatingNavigationContentView";

        //view model taken from the binding context
        private VPLayoutViewModel ViewModel
        {
            get
            {
                // Null when the binding context is missing or of another type, so callers check
                // before use.
                return BindingContext as VPLayoutViewModel;
            }
        }

		public FloatingNavigationView()
		{
            InitializeComponent();
        }

        /// <summary>
        /// Initializes FloatingNavigationView by setting binding context to given view model and setting content view content
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="mainView"></param>
        public FloatingNavigationView(VPLayoutViewModel viewModel, View mainView)
        {
            // Order matters: the content and command are set before BindingContext, and theming
            // and ShowNavigation both return early without a view model.
            InitializeComponent();

            //set content view content
            FloatingNavigationContentView.Content = mainView;

            //setup action bar toggle command
            viewModel.ActionBarToogleCommand = new Command(TogglePageActionBar);

            //set binding context to view model
            this.BindingContext = viewModel;

            //color views according to color properties in view model
            ColorThemeViews();

            //default - show navigation
            ShowNavigation();
        }

        /// <summary>
        /// Restart the timer used to hide the page action bar.
        /// </summary>
        /// <param name="delayInMilli">Delay in milliseconds to start the timer.</param>
        public void RestartToggleActionBarTimer(int delayInMilli = 3000)
        {
            ToggleActionBarTimer?.Stop();
            // The previous timer is stopped first so only one hide is pending; with the default,
            // the bar hides 3000 ms after the last restart.
            ToggleActionBarTimer = new IntervalTimer(delayInMilli, () => HidePageActionBar());
            ToggleActionBarTimer.Start();
        }

        /// <summary>
        /// Colors the views accoring to their ColorProperty
        /// The color the icon is base is on the luminance of their color
        /// </summary>
        public void ColorThemeViews()
        {
            // Without a view model nothing is themed; the constructor calls this again once the
            // binding context is set.
            if (ViewModel == null) return;

            ThemeFloatingActionButton(ViewModel.FabNavAction0, FabNavActionIcon0);
            ThemeFloatingActionButton(ViewModel.FabNavAction1, FabNavActionIcon1);
            ThemeFloatingActionButton(ViewModel.FabClosePageAction, FabClosePageActionIcon);
            ThemeFloatingActionButton(ViewModel.FabToggleActionbar, FabToggleActionbarIcon);

            // Theme FAB
            if(ImageHelper.IsEmbeddedIconSource(ViewModel.FabIcon))
            {
                Color fabIconColor = ColorHelper.GetThemeBasedForegroundColor(FAB.BackgroundColor);
                ImageSource source = FABIcon.Source;
                // Source is cleared and set again because assigning the same value raises no
                // change, so this makes CachedImage reload the icon with the new tint.
                FABIcon.Source = null;
                FABIcon.Transformations = new List<FFImageLoading.Work.ITransformation>()
                {
                    new TintTransformation()
                    {
                        HexColor = ColorHelper.GetHexColorString(fabIconColor, true),
                        EnableSolidColor = true,
                    }
                };
                FABIcon.Source = source;
            }

            // Theme tap actions
            for (int i = 0; i < ViewModel.TapPageActions.Count; i++)
            {
                TapAction tapPageAction = ViewModel.TapPageActions[i];
                if(tapPageAction != null && tapPageAction.Icon != null && ImageHelper.IsEmbeddedIconSource(tapPageAction.Icon))
                {                    
                    // With a transparent action color the icon sits on the bar itself, so contrast
                    // is taken against the bar color.
                    Color pageActionIconColor = tapPageAction.Color.Equals(Color.Transparent) ? ColorHelper.GetThemeBasedForegroundColor(ViewModel.PageActionBarColor) : ColorHelper.GetThemeBasedForegroundColor(tapPageAction.Color);
                    
                    // Only PageActionIcon0 to PageActionIcon4 exist, so entries past index 4 find
                    // nothing and are skipped.
                    FFImageLoading.Forms.CachedImage pageActionBarIcon = FindByName($"PageActionIcon{i}") as FFImageLoading.Forms.CachedImage;
                    if (pageActionBarIcon != null)
                    {
                        ImageSource source = pageActionBarIcon.Source;
                        // Same clear-and-reassign as for the FAB icon, so the new tint is applied
                        // on reload.
                        pageActionBarIcon.Source = null;
                        pageActionBarIcon.Transformations = new List<FFImageLoading.Work.ITransformation>()
                        {
                            new TintTransformation()
                            {
                                HexColor = ColorHelper.GetHexColorString(pageActionIconColor, true),
                                EnableSolidColor = true,
                            }
                        };
                        pageActionBarIcon.Source = source;
                    }
                    // Labels are recolored only when they are shown and the icon is embedded.
                    if(ViewModel.ShowPageActionBarLabels && FindByName($"PageActionLabel{i}") is Label pageActionBarLabel)
                    {
                        pageActionBarLabel.TextColor = ViewModel.ContentTextColor;
                    }
                }
            }
        }

        /// <summary>
        /// Animates the views to show the navigation
        /// </summary>
        public async void ShowNavigation()
        {
            //dont animate if one animation is currently happening
            if (isAnimating || ViewModel == null) return;

            //set is animating to true
            if (!isNavigationVisible)
            {
                isAnimating = true;
                
                // WhenAny resumes when the first task finishes, so isAnimating is cleared before
                // the slower animations end.
                await Task.WhenAny(
                    AnimateFloatingActionButton(ViewModel.FabNavAction0, FabNavAction0, true), 
                    AnimateFloatingActionButton(ViewModel.FabNavAction1, FabNavAction1, true),
                    AnimateFloatingActionButton(ViewModel.FabClosePageAction, FabClosePageAction, true),
                    AnimateFloatingActionButton(ViewModel.FabToggleActionbar, FabToggleActionbar, true),
                    Device.InvokeOnMainThreadAsync(() =>
                    {
                        if (ViewModel.ShowPageActionBar)
                        {
                            if (ViewModel.ShowPageActionBarToggle)
                            {
                                // With the toggle enabled, the bar starts invisible and ignores
                                // taps until TogglePageActionBar shows it.
                                PageActionBar.Opacity = 0;
                                PageActionBar.InputTransparent = true;
                            }
                            else
                            {
                                AnimationHelper.AnimateView(PageActionBar, AnimationType.Show, ViewModel.FabToggleActionbar.TranslationX, ViewModel.FabToggleActionbar.TranslationY, 1000);
                                PageActionBar.InputTransparent = false;
                            }
                            for (int i = 0; i < ViewModel.TapPageActions.Count; i++)
                            {
                                TapAction tapPageAction = ViewModel.TapPageActions[i];
                                if (tapPageAction != null && tapPageAction.IsVisible)
                                {
                                    View pageActionLayout = this.FindByName<View>($"PageAction{i}");
                                    if (pageActionLayout != null)
                                    {
                                        if (tapPageAction.Animate)
                                        {
                                           AnimateFloatingActionButton(tapPageAction, pageActionLayout, true);
                                        }
                                        else
                                        {
                                            pageActionLayout.Opacity = tapPageAction.Opacity;
                                        }
                                    }
                                }
                            }
                        }
                    })
                );

                // Set before UpdateContentMargin, which reserves bar space only while navigation
                // is visible.
                isNavigationVisible = true;
                UpdateContentMargin();

                isAnimating = false;
            }
        }
        internal async void TogglePageIsLoading(bool isLoading, string text = null, Color? color = null)
        {
            if (isLoading)
            {
                LoadingLayout.IsVisible = true;
                // Starts fully transparent so the show animation fades the overlay in.
                LoadingLayout.Opacity = 0;
                // Dims the page to half-opacity black behind the indicator.
                LoadingLayout.BackgroundColor = Color.Black.MultiplyAlpha(0.5);
                LoadingIndicator.Color = color ?? AppConfigResources.ColorAccent;

                if (String.IsNullOrWhiteSpace(text))
                    LoadingLabel.IsVisible = false;
                else
                {
                    LoadingLabel.IsVisible = true;
                    LoadingLabel.Text = text;
                }
                await AnimationHelper.AnimateView(LoadingLayout, AnimationType.Show, 0, 0, 1000);
            }
            else
            {
                await AnimationHelper.AnimateView(LoadingLayout, AnimationType.Hide, 0, 0, 1000);
                // Hidden only after the fade-out finishes so the animation stays visible.
                LoadingLayout.IsVisible = false;
                LoadingLayout.BackgroundColor = Color.Transparent;
                LoadingLabel.Text = "";
                // Resets to the accent color so the next call without a color does not reuse the
                // previous one.
                LoadingIndicator.Color = AppConfigResources.ColorAccent;
            }
        }

        /// <summary>
        /// Animates the views to hide the navigation
        /// </summary>

        public async void HideNavigation()
        {
            //dont animate if one animation is currently happening
            if (isAnimating || ViewModel == null) return;

            //set is animating to true
            if (isNavigationVisible)
            {
                isAnimating = true;

                // Cleared before the animations so the content margin is released at once, not
                // after the buttons leave.
                isNavigationVisible = false;
                UpdateContentMargin();

                await Task.WhenAny(
                    AnimateFloatingActionButton(ViewModel.FabNavAction0, FabNavAction0, false),
                    AnimateFloatingActionButton(ViewModel.FabNavAction1, FabNavAction1, false),
                    AnimateFloatingActionButton(ViewModel.FabClosePageAction, FabClosePageAction, false),
                    AnimateFloatingActionButton(ViewModel.FabToggleActionbar, FabToggleActionbar, false)
                );

                isAnimating = false;
            }
        }
        /// <summary>
        /// Toggles the visibility of the navigation
        /// </summary>
        /// <param name="show"></param>
        public void ToggleNavigation(bool show = true)
        {
            if (show == isNavigationVisible)
                return;
            if (show)
            {
                ShowNavigation();
            }
            else
            {
                HideNavigation();
            }

        }


        /// <summary>
        /// Toggles page action bar
        /// </summary>
        /// <param name="obj"></param>
        void TogglePageActionBar(object obj)
        {
            TogglePageActionBar();
        }

        /// <summary>
        /// Hides page action bar
        /// </summary>
        void HidePageActionBar()
        {
            TogglePageActionBar(false);
        }

        /// <summary>
        /// Toggles the animation of the pageActionBar	
        /// </summary>
        public async void TogglePageActionBar(bool? force = null)
        {
            // dont toggle if currently toggling or toggling is not enabled
            if (isTogglingActionBar || ViewModel == null || !ViewModel.ShowPageActionBarToggle)
                return;

            // Marks the start toggle as done so OnSizeAllocated does not toggle again on later
            // size changes.
            hasToggeledPageActionBarOnStart = true;
            isTogglingActionBar = true;
            // A null force flips the state; false always hides, which is how the timer closes the
            // bar.
            ViewModel.IsPageActionBarToggeled = force ?? !ViewModel.IsPageActionBarToggeled;

            //stop timer if its running
            ToggleActionBarTimer?.Stop();

            //animation time in milli
            uint animationTime = 200;

            //if page action bar is toggeld show navigation close FAB and toggle page action bar
            if (ViewModel.IsPageActionBarToggeled)
            {
                await Task.WhenAny(
                    AnimationHelper.AnimateView(FabClosePageAction, AnimationType.SlideInLeft, ViewModel.FabClosePageAction.TranslationX, ViewModel.FabClosePageAction.TranslationY, animationTime),
                    AnimationHelper.AnimateView(FabToggleActionbar, AnimationType.SlideOutBottom, ViewModel.FabToggleActionbar.TranslationX, ViewModel.FabToggleActionbar.TranslationY, animationTime),
                    AnimationHelper.AnimateView(PageActionBar, AnimationType.SlideInBottom, 0, 0, animationTime)
                );
                UpdateContentMargin();
                //restart timer
                if(ViewModel.IsPageActionBarFloating)
                    RestartToggleActionBarTimer();
            }
            else //if page action bar is not toggled hide navigation close FAB and hide page action bar
            {
                UpdateContentMargin();
                await Task.WhenAny(
                    AnimationHelper.AnimateView(FabClosePageAction, AnimationType.SlideOutLeft, ViewModel.FabClosePageAction.TranslationX, ViewModel.FabClosePageAction.TranslationY, animationTime),
                    AnimationHelper.AnimateView(FabToggleActionbar, isNavigationVisible ? AnimationType.SlideInBottom : AnimationType.Hide, ViewModel.FabToggleActionbar.TranslationX, ViewModel.FabToggleActionbar.TranslationY, animationTime),
                    AnimationHelper.AnimateView(PageActionBar, AnimationType.SlideOutBottom, 0, 0, animationTime)
                );
            }
            // Cleared only after the animations so taps during a toggle are ignored.
            isTogglingActionBar = false;
         
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Updated on every call because UpdateSafeAreaInsets reads it to choose portrait or
            // landscape insets.
            isLandscape = width > height;            

            // Skips non-positive sizes from early layout passes and repeated calls with an
            // unchanged size.
            if (width > 0 && height > 0 && (Math.Abs(this.width - width) > double.Epsilon || Math.Abs(this.height - height) > double.Epsilon))
            {
                this.width = width;
                this.height = height;

                UpdateSafeAreaInsets();

                //If page action bar is toggled on start toggle and animate it
                if (!hasToggeledPageActionBarOnStart)
                    TogglePageActionBar();

                // Runs after layout so PageActionBar.Height reflects the new size.
                UpdateContentMargin();
            }
        }

        private void UpdateContentMargin()
        {
            // Only a docked bar reserves space below the content; a floating bar overlays it.
            if (isNavigationVisible && ViewModel.ShowPageActionBar && !ViewModel.IsPageActionBarFloating)
                FloatingNavigationContentView.Margin = new Thickness(0, 0, 0, PageActionBar.Height);
            else
                FloatingNavigationContentView.Margin = new Thickness(0);
        }

        /// <summary>
        /// Themes a TapAction button
        /// </summary>
        /// <param name="tapAction"></param>
        /// <param name="button"></param>
        void ThemeFloatingActionButton(TapAction tapAction, FFImageLoading.Forms.CachedImage button)
        {
            if(tapAction != null && tapAction.Icon != null)
            {
                // A transparent action color means the action has no background of its own, so the
                // content text color is used; otherwise a foreground is picked to contrast with
                // the action's color.
                Color tintColor = tapAction.Color.Equals(Color.Transparent) ? ViewModel.ContentTextColor : ColorHelper.GetThemeBasedForegroundColor(tapAction.Color);
                // When the tint resolves to black, the icon is left untinted and keeps its own
                // colors.
                if(!tintColor.Equals(Color.Black))
                {
                    ImageSource source = button.Source;
                    // Clearing and restoring Source forces a reload so the tint transformation
                    // takes effect.
                    button.Source = null;
                    button.Transformations = new List<FFImageLoading.Work.ITransformation>()
                    {
                        new TintTransformation()
                        {
                            HexColor = ColorHelper.GetHexColorString(tintColor, true),
                            EnableSolidColor = true,
                        }
                    };
                    button.Source = source;
                }
            }
        }

        /// <summary>
        /// If the given tap action is visible animate the given view with the given time and animation type
        /// </summary>
        /// <param name="tapAction">TapAction, visibility and animation property</param>
        /// <param name="view">target View</param>
        /// <param name="show">Show/Hide</param>
        /// <param name="time">Animation time</param>
        /// <param name="animationType">Animation type</param>
        /// <returns></returns>
        
        Task AnimateFloatingActionButton(TapAction tapAction, View view, bool show, uint time = 1000, AnimationType? animationType = null)
        {
            if(tapAction != null && tapAction.IsVisible && view != null)
            {
                // Input is switched first so a hiding button stops taking taps while it fades out.
                view.InputTransparent = !show;
                // An explicit animationType wins; otherwise a show uses the action's own type only
                // if Animate is set, and a hide is always Hide.
                AnimationType type = animationType ?? (show ? (tapAction.Animate ? tapAction.AnimationType : AnimationType.Show) : AnimationType.Hide);
                return AnimationHelper.AnimateView(view, type, tapAction.TranslationX, tapAction.TranslationY, time);              
            }
            // A null, hidden or missing action still yields a task lasting the animation time, so
            // the WhenAny callers get the same timing.
            return Task.Delay((int)time);
        }

        /// <summary>
        /// Updates the margin of the designated views based on platorm specific safe area insets
        /// </summary>
        public void UpdateSafeAreaInsets()
        {
            // Read once into a local, since each ViewModel access casts BindingContext again.
            var viewModel = ViewModel;
            if (viewModel != null && viewModel.HasSafeAreaOffset)
            {
                Thickness safeArea = viewModel.ContentSafeAreaOffsetPortrait;
                if (isLandscape)
                    safeArea = viewModel.ContentSafeAreaOffsetLandscape;
                    
                //NOTE: Margin not Padding because event overlay also needs to be below the insets
                if(FabNavAction0 != null)
                    FabNavAction0.Margin = safeArea;
                if (FabNavAction1 != null)
                    FabNavAction1.Margin = safeArea;
                // Safe area and FabMargin add per side, e.g. a bottom inset of 34 plus a FabMargin
                // bottom of 16 gives 50.
                FAB.Margin = new Thickness(safeArea.Left + viewModel.FabMargin.Left, safeArea.Top + viewModel.FabMargin.Top, safeArea.Right + viewModel.FabMargin.Right, safeArea.Bottom + viewModel.FabMargin.Bottom);
                // Built from the configured padding rather than the current one, so repeated calls
                // do not keep adding 16.
                PageActionBar.Padding = new Thickness(viewModel.PageActionBarPadding.Left, viewModel.PageActionBarPadding.Top, viewModel.PageActionBarPadding.Right, viewModel.PageActionBarPadding.Bottom + 16);
            }
        }
    }
}
