/*
 * A multi-page onboarding carousel page that can run an optional logo intro animation, then fades
 * in the pages and the Skip/Next/Done button bar. Some pages carry a required permission task.
 * Swiping past such a page, pressing Next or pressing Skip asks for that permission before moving
 * on, and BusyPageItem locks navigation while a request is running. Size changes switch every item
 * between a stacked portrait layout and a side-by-side landscape layout. Subclasses supply OnDone,
 * which runs from the Done button or from Next on the last page.
 */
using LannoLix.Common;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Permission = Plugin.Permissions.Abstractions.Permission;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Plugin.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract partial class OnboardingCarousel : ContentPage, IOnboarding
    {
        /// <summary>
        /// Runs from the Done button and from OnNext when the current page is the last one.
        /// </summary>
        public abstract void OnDone();

        /// <summary>
        /// Last size from OnSizeAllocated, 0 until the first real allocation. PopulateIntro and
        /// HasSafeAreaOffset read these values.
        /// </summary>
        private double width;
        private double height;

        /// <summary>
        /// Returns null if BindingContext is set to something other than an OnboardingViewModel.
        /// </summary>
        private OnboardingViewModel ViewModel => BindingContext as OnboardingViewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Uses the stored width and height, which are still 0 on the first appearance, so the
            // top inset can only apply after a size allocation.
            HasSafeAreaOffset();
            // Every appearance starts the carousel again from the first page.
            Carousel.Position = 0;
            // Removing the handler before adding it keeps a single PositionSelected subscription
            // when the page appears more than once.
            Carousel.PositionChanged -= PositionSelected;
            Carousel.PositionChanged += PositionSelected;
            // The carousel stays invisible until PopulateIntro fades it in.
            Carousel.Opacity = IsPopulated ? 1 : 0;

            UpdateIntroButtons();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Carousel.PositionChanged -= PositionSelected;
        }

        /// <summary>
        /// Counts Android permission request rounds for the current task. DoOnboardingTaskAsync
        /// resets it to 0 once the task is done.
        /// </summary>
        private int StepCount { get; set; } = 0;
        /// <summary>
        /// The first intro page from the provided OnboardingViewModel which has an onboarding task and is not done yet.
        /// While it is set (not null) any other functionality to go to another page will be disabled
        /// </summary>
        public OnboardingItem BusyPageItem { get; set; }

        /// <summary>
        /// OnboardingCarousel constructor with phase items
        /// </summary>
        /// <param name="intro">see <see cref="OnboardingViewModel"/></param>
        public OnboardingCarousel(OnboardingViewModel intro)
        {
            // Init runs InitializeComponent, so the XAML elements exist before any other member
            // uses them.
            Init(intro);
        }

        /// <summary>
        /// This is dummy implementation for the designer in Visual Studio. Please apply the constructor with the OnboardingViewModel
        /// </summary>
        public OnboardingCarousel()
        {
            // Init with no argument binds a new, empty view model. One sample item is then added
            // so the page shows something.
            Init();
            ViewModel.AddIntroItem(new OnboardingItem
            {
                Image = "https://webpage-cdn.kontakt.io/uploads/2016/01/13150717/event-1038x584.png",
                Title = "Onboarding",
                Subtitle = "Example page",
                Description = "You need to provide the constructor with an OnboardingViewModel",
                TitleTextColor = Color.Black,
                DescriptionTextColor = Color.Black
            });
        }

        private void Init(OnboardingViewModel intro = null)
        {
            InitializeComponent();
            // A null argument falls back to a fresh view model, so ViewModel is not null after
            // construction.
            BindingContext = intro ?? new OnboardingViewModel();

            if(Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major >= 14)
                Indicator.WidthRequest = 1000; //Workaround: fixes layout issue on iOS 14
        }

        /// <summary>
        /// Runs once, after the logo step. IsPopulated is set before UpdateIntroButtons so that
        /// call takes the branch that shows the button bar. Layout uses the last allocated size, so
        /// items get their sizes before they fade in.
        /// </summary>
        private async void PopulateIntro()
        {
            ViewModel.InitPages();
            RevalidateLayout(width, height);
            IsPopulated = true;
            UpdateIntroButtons();

            await Task.WhenAll(
                  Carousel.FadeTo(1, ViewModel.AnimationFadeDelay),
                  NavigationButtonBar.FadeTo(1, ViewModel.AnimationFadeDelay)
            );
        }
        /// <summary>
        /// Decides whether the carousel logo view is visible.
        /// </summary>
        /// <returns></returns>
        public virtual bool ShowLogo()
        {
            // An empty or whitespace-only logo counts as no logo.
            return !string.IsNullOrWhiteSpace(ViewModel.Logo);
        }
       /// <summary>
       /// Decides whether the logo animation should be enabled.
       /// </summary>
       /// <returns></returns>
        public virtual bool ShowLogoAnimation()
        {
            return ViewModel.ShowLogoAnimation;
        }

        /// <summary>
        /// The first call, before population, plays the logo intro and then populates. Later calls
        /// only switch the button set for the current page. Because the method is async void,
        /// callers do not wait for the animation.
        /// </summary>
        private async void UpdateIntroButtons()
        {
            if (!IsPopulated)
            {
                if (ViewModel != null)
                {
                    // The animation needs both a logo and the view model flag. Otherwise the logo
                    // just becomes visible at once.
                    if (ShowLogoAnimation() && ShowLogo())
                    {
                        skipBtn.IsVisible = false;
                        nextBtn.IsVisible = false;
                        doneBtn.IsVisible = false;
                        NavigationButtonBar.IsVisible = false;
                        LogoLayout.IsVisible = true;
                        // All navigation buttons stay hidden during this delay and the animation
                        // that follows.
                        await Task.Delay(ViewModel.StartDelay);

                        // Remembers where the layout placed the logo; the animation ends at these
                        // coordinates.
                        var defaultX = LogoLayout.X;
                        var defaultY = LogoLayout.Y;

                        LogoLayout.TranslationX = defaultX;
                        // Starts the logo offset so its vertical center matches the page center.
                        // For example, a page height of 800 and a logo height of 100 give 350.
                        LogoLayout.TranslationY = (Height / 2) - (LogoLayout.Height / 2);

                        await LogoLayout.ScaleTo(1, ViewModel.AnimationScaleDelay, ViewModel.AnimeScaleTo);
                        // Fade-in and the move back to the remembered position run at the same
                        // time.
                        await Task.WhenAll(
                            LogoLayout.FadeTo(1, ViewModel.AnimationFadeDelay),
                            LogoLayout.TranslateTo(defaultX, defaultY, ViewModel.AnimationTranslateDelay, ViewModel.AnimeTranslateTo)
                        );
                    }
                    else
                        LogoLayout.Opacity = 1;
                }

                PopulateIntro();
            }
            else
            {
                NavigationButtonBar.IsVisible = true;

                var isLastPage = IsCurrentLastPage();

                // Skip and Next appear on every page except the last, and Done only on the last.
                // With a single page, Done is the only button.
                skipBtn.IsVisible = !isLastPage;
                nextBtn.IsVisible = !isLastPage;
                doneBtn.IsVisible = isLastPage;
            }
        }

        public virtual void OnNavigationStepClicked(object sender, EventArgs e)
        {
            // Dispatches on the StyleId of the tapped view. An id other than Skip, Next or Done is
            // ignored.
            switch (((View)sender).StyleId)
            {
                case "Skip":
                    OnSkip();
                    break;
                case "Next":
                    OnNext();
                    break;
                case "Done":
                    OnDone();
                    break;
            }
        }

        public virtual void OnSkip()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Does nothing while a permission task is running.
                if (BusyPageItem != null)
                    return;

                // IsBusy is set during the jumps so PositionSelected skips its task checks for the
                // pages scrolled past.
                IsBusy = true;
                var count = GetPageCount();
                // If no required page stays unfinished, the target is the last page.
                var requiredStep = GetLastPageIndex();

                // Goes through pages in order and tries each required, unfinished task with the
                // rationale dialog allowed. The first task that still fails becomes the target.
                // For example, with four pages where page 1 is declined, the carousel goes to page
                // 1.
                for (int i = 0; i < count; i++)
                {
                    OnboardingItem item = ViewModel.Items[i];

                    bool doesStepRequired = item.IsTaskRequired && !item.IsTaskDone;
                    if (doesStepRequired)
                        doesStepRequired = !await DoOnboardingTaskAsync(item, true);

                    if (doesStepRequired)
                    {
                        requiredStep = i;
                        break;
                    }
                }
                GoToPage(requiredStep, true, ScrollToPosition.Center);
                IsBusy = false;
            });
        }

        public void PositionSelected(object sender, PositionChangedEventArgs e)
        {
            // Acts only when the position really changed, and records it in the view model.
            if (ViewModel != null && e?.CurrentPosition is int position && position != ViewModel.Position)
            {
                ViewModel.Position = position;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // While a task is running, any swipe is undone by scrolling back to the busy
                    // page.
                    if (BusyPageItem != null)
                    {
                        if (GetCurrentPageItem().Position != BusyPageItem.Position)
                            GoToPage(BusyPageItem.Position, false, ScrollToPosition.Center);
                        return;
                    }

                    // Checks the page before the new position, if that page holds a required task.
                    if (!IsBusy && position >= 1 && position < GetPageCount())
                    {
                        var previousStep = GetPreviousPageIndex();
                        var item = GetPageItem(previousStep);

                        if (item != null && item.IsOnboardingTaskStep && item.IsTaskRequired)
                        {
                            // If permission is not granted yet, it requests it. For example, when
                            // swiping from page 2 to 3 with page 2 requiring a permission, a
                            // successful request keeps position 3 and a failed one returns to page
                            // 2.
                            if (!await CheckOnboardingTaskStatusAsync(item))
                            {
                                if (await DoOnboardingTaskAsync(item, false))
                                    previousStep += 1;

                                Carousel.Position = previousStep;
                            }
                            else
                                item.IsTaskDone = true;
                        }
                    }
                });
            }

            // Keeps the Skip/Next/Done set in step with the new position once the intro is shown.
            if(IsPopulated)
                UpdateIntroButtons();
        }

        public virtual async Task<bool> CheckOnboardingTaskStatusAsync(OnboardingItem item)
        {
            // Only a required, unfinished permission task is checked live. Every other case
            // returns the stored IsTaskDone.
            if (BusyPageItem == null && item.IsTaskRequired && !item.IsTaskDone)
            {
                if (item.OnboardingTask is Permission permission)
                {
                    // BusyPageItem stays set during the check, which blocks navigation until the
                    // status comes back.
                    BusyPageItem = item;
                    var result = await CrossPermissions.Current.CheckPermissionStatusAsync(permission) == PermissionStatus.Granted;
                    BusyPageItem = null;
                    return result;
                }
            }

            return item.IsTaskDone;
        }

        /// <summary>
        /// Shows an alert only when the item has dialog text. The return value tells callers
        /// whether a dialog appeared, and they use it to decide whether to open the app settings.
        /// </summary>
        public virtual async Task<bool> ShowOnboardingTaskDialogAsync(OnboardingItem item, bool cancelable = false)
        {
            if(!string.IsNullOrWhiteSpace(item.TaskDialogText))
            {
                await DisplayAlert(item.Title, item.TaskDialogText, "OK");
                return true;
            }

            return false;
        }

        public virtual async Task<bool> DoOnboardingTaskAsync(OnboardingItem item, bool showRationalDialog)
        {
            // Only one task can run at once. Items without a required Permission task skip
            // straight to returning their IsTaskDone.
            if (BusyPageItem == null && item.IsTaskRequired && item.OnboardingTask is Permission permission)
            {
                ViewModel.IsBusy = true;
                BusyPageItem = item;

                var isRationalDialogShown = false;

                try
                {
                    var status = PermissionStatus.Unknown;

                    //Workaround: fixes permission request on iOS 14.
                    if (Device.RuntimePlatform == Device.iOS && (permission == Permission.Location || permission == Permission.LocationAlways || permission == Permission.LocationWhenInUse) && DeviceInfo.Version.Major >= 14)
                    {
                        status = await PermissionRequestiOS14Async<Xamarin.Essentials.Permissions.LocationWhenInUse>();
                    }
                    else
                    {
                        status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                        if (status != PermissionStatus.Granted)
                        {
                            // The rationale dialog is shown only when the caller allows it and the
                            // platform reports that a rationale should be shown.
                            if (showRationalDialog && await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission))
                            {
                                isRationalDialogShown = true;
                                await ShowOnboardingTaskDialogAsync(item, false);
                            }

                            var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { permission });
                            // If the result has no entry for this permission, the status from the
                            // check is kept.
                            if (results.ContainsKey(permission))
                                status = results[permission];
                        }
                    }

                    if (status == PermissionStatus.Granted)
                        item.IsTaskDone = true;
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS the task is marked done whatever the outcome, so navigation is
                        // never blocked. Denied, Disabled and Restricted only show the dialog.
                        // Other statuses open the app settings when the dialog was shown.
                        if (status == PermissionStatus.Denied || status == PermissionStatus.Disabled || status == PermissionStatus.Restricted)
                            await ShowOnboardingTaskDialogAsync(item, false);
                        else if (await ShowOnboardingTaskDialogAsync(item, true))
                            CrossPermissions.Current.OpenAppSettings();

                        item.IsTaskDone = true;
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        // Android retries once. The first denial, when no rationale was shown,
                        // clears the lock, raises StepCount and calls this method again with the
                        // rationale allowed. If that inner call does not finish the task, the
                        // dialog is offered, it may open the settings, and the task is marked
                        // done. A denial with StepCount above 1 also ends the task.
                        if (status == PermissionStatus.Denied && StepCount > 1)
                            item.IsTaskDone = true;
                        else if (!isRationalDialogShown)
                        {
                            // Must be cleared, or the nested call would see a busy item and return
                            // at once.
                            BusyPageItem = null;
                            StepCount++;
                            if (!await DoOnboardingTaskAsync(item, true))
                            {
                                if (await ShowOnboardingTaskDialogAsync(item, true))
                                    CrossPermissions.Current.OpenAppSettings();
                            }
                            item.IsTaskDone = true;
                        }
                        else
                            StepCount++;
                    }
                    else
                        item.IsTaskDone = true;
                }
                catch (Exception)
                {
                    // Any failure marks the task done, so the carousel is never stuck on this
                    // page.
                    item.IsTaskDone = true;
                }

                ViewModel.IsBusy = false;
                BusyPageItem = null;
            }

            // Workaround: reset request count for Android
            if (item.IsTaskDone)
                StepCount = 0;

            // True means the caller may move past this page.
            return item.IsTaskDone;
        }

        public async Task<PermissionStatus> PermissionRequestiOS14Async<TPermission>() where TPermission : Xamarin.Essentials.Permissions.BasePermission, new()
        {
            // The request is started but not awaited. Status is polled until it leaves Unknown.
            Xamarin.Essentials.Permissions.RequestAsync<TPermission>();

            var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<TPermission>();
            // Checks every 50 ms for as long as the status stays Unknown.
            while (status == Xamarin.Essentials.PermissionStatus.Unknown)
            {
                await Task.Delay(50);
                status = await Xamarin.Essentials.Permissions.CheckStatusAsync<TPermission>();
            }

            // Converts the Essentials status to the Permissions plugin status. Unmatched values
            // become Unknown.
            switch (status)
            {
                case Xamarin.Essentials.PermissionStatus.Denied:
                    return Plugin.Permissions.Abstractions.PermissionStatus.Denied;
                case Xamarin.Essentials.PermissionStatus.Disabled:
                    return Plugin.Permissions.Abstractions.PermissionStatus.Disabled;
                case Xamarin.Essentials.PermissionStatus.Granted:
                    return Plugin.Permissions.Abstractions.PermissionStatus.Granted;
                case Xamarin.Essentials.PermissionStatus.Restricted:
                    return Plugin.Permissions.Abstractions.PermissionStatus.Restricted;
                case Xamarin.Essentials.PermissionStatus.Unknown:
                default:
                    return Plugin.Permissions.Abstractions.PermissionStatus.Unknown;
            }
        }

        public virtual void OnNext()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Ignored while a permission task is running.
                if (BusyPageItem != null)
                    return;

                var currentStep = GetCurrentPageIndex();

                if (currentStep < GetLastPageIndex())
                {
                    var nextStep = GetNextPageIndex();
                    var currentPage = GetPageItem(currentStep);

                    // An unfinished task page moves on only if its task succeeds. Otherwise the
                    // carousel stays on it.
                    if (currentPage.IsOnboardingTaskStep && !currentPage.IsTaskDone)
                    {
                        try
                        {
                            if (await DoOnboardingTaskAsync(currentPage, false))
                                GoToPage(nextStep, true, ScrollToPosition.Center);
                        }
                        catch (Exception) //only possible exception is a double request in iOS 14 which is not important and therefore will be ignored
                        {
                            GoToPage(nextStep, true, ScrollToPosition.Center);
                        }
                    }
                    else
                        GoToPage(nextStep, true, ScrollToPosition.Center);
                }
                else if (currentStep == GetLastPageIndex())
                {
                    // On the last page, Next refreshes the buttons and then finishes through
                    // OnDone.
                    UpdateIntroButtons();
                    OnDone();
                }
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Reacts only to real, changed sizes, such as a rotation from 390x844 to 844x390.
            // Repeated calls with the same size do not lay the page out again.
            if (width > 0 && height > 0 && (Math.Abs(this.width - width) > double.Epsilon || Math.Abs(this.height - height) > double.Epsilon))
            {
                this.width = width;
                this.height = height;

                HasSafeAreaOffset();
                RevalidateLayout(width, height);
            }
        }

        private void HasSafeAreaOffset()
        {
            // Adds padding only when the device reports a safe-area inset. Bottom padding is
            // always 20. Top padding is 20 in portrait with a vertical inset, otherwise 0.
            if (Math.Max(On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().VerticalThickness, On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().HorizontalThickness) > 0)
                RootLayout.Padding = new Thickness(0, height > width && On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets().VerticalThickness > 0 ? 20 : 0, 0, 20);
        }

        private void RevalidateLayout(double width, double height)
        {
            // Portrait stacks the image and text, each sized from the height. For example, a phone
            // height of 800 gives 400, and a small screen gives an image of 400/1.2 ≈ 333.
            if (width < height)
            {
                foreach (OnboardingItem item in ViewModel.Items)
                {
                    item.Orientation = StackOrientation.Vertical;
                    item.HorizontalTextAlignment = TextAlignment.Center;
                    item.TextLayoutHorizontalOptions = LayoutOptions.Center;
                    item.TextLayoutVerticalOptions = LayoutOptions.Start;
                    var itemSize = height / (Device.Idiom.Equals(TargetIdiom.Tablet) ? 2.4 : 2.0);
                    item.LayoutImageSize = LannoLixImpl.IsDeviceScreenSmall ? itemSize / 1.2 : itemSize;
                    item.TextLayoutHeight = LannoLixImpl.IsDeviceScreenSmall ? itemSize : itemSize;
                    item.TextLayoutWidth = itemSize;
                }

                if (Device.RuntimePlatform == Device.iOS)
                    Carousel.PeekAreaInsets = new Thickness(8, 0, 8, 0);

                // In portrait the bar takes the full width on phones and width/1.2 on tablets.
                NavigationButtonBar.WidthRequest = width / (Device.Idiom.Equals(TargetIdiom.Tablet) ? 1.2 : 1);
            }
            else
            {
                foreach (OnboardingItem item in ViewModel.Items)
                {
                    item.Orientation = StackOrientation.Horizontal;
                    item.HorizontalTextAlignment = TextAlignment.Start;
                    item.TextLayoutHorizontalOptions = LayoutOptions.Start;
                    item.TextLayoutVerticalOptions = LayoutOptions.Center;
                    // Landscape puts the image and text side by side, sized from the width. For
                    // example, a phone width of 844 gives 422.
                    var newItemSize = width / (Device.Idiom.Equals(TargetIdiom.Tablet) ? 2.5 : 2.0);
                    item.LayoutImageSize = LannoLixImpl.IsDeviceScreenSmall ? newItemSize / 1.2 : newItemSize;
                    item.TextLayoutHeight = newItemSize;
                    item.TextLayoutWidth = newItemSize;
                }

                if (Device.RuntimePlatform == Device.iOS)
                    Carousel.PeekAreaInsets = new Thickness(16, 0, 16, 0);

                // In landscape the bar takes width/1.2 on phones (844 → ≈703) and width/1.5 on
                // tablets.
                NavigationButtonBar.WidthRequest = width / (Device.Idiom.Equals(TargetIdiom.Tablet) ? 1.5 : 1.2);
            }

            // Scrolls to the current page again without animation so it stays centered after the
            // size changes.
            GoToPage(GetCurrentPageIndex(), false, ScrollToPosition.Center);
        }

        /// <summary>
        /// Move to the page with given index
        /// </summary>
        /// <param name="index">Target onboarding page index <see cref="GetLastPageIndex"/></param>
        /// <param name="animate">Controls whether or not the operation is animated</param>
        /// <param name="scrollPosition">Scrolling position</param>
        public void GoToPage(int index, bool animate = true, ScrollToPosition scrollPosition = ScrollToPosition.Center)
        {
            // Does nothing when there are no pages. Indexes above the last page are clamped to it,
            // and negative ones lose their sign (−2 becomes 2).
            if (GetPageCount() > 0)
            {
                if (index > GetLastPageIndex())
                    index = GetLastPageIndex();

                Carousel.ScrollTo(Math.Abs(index), position: scrollPosition, animate: animate);
            }
        }

        /// <summary>
        /// Move to the first page
        /// </summary>
        public void GoToFirstPage()
        {
            // Jumps without animation.
            GoToPage(0, false, ScrollToPosition.Center);
        }

        /// <summary>
        /// Move to the next page
        /// </summary>
        public void GoToNextPage()
        {
            GoToPage(GetNextPageIndex(), true, ScrollToPosition.Center);
        }

        /// <summary>
        /// Move to the previous page
        /// </summary>
        public void GoToPreviousPage()
        {
            GoToPage(GetPreviousPageIndex(), true, ScrollToPosition.Center);
        }

        /// <summary>
        /// Move to the last page
        /// </summary>
        /// <param name="skipRequiredPages">User hits skip, so the required task steps will be handled.</param>
        public void GoToLastPage(bool skipRequiredPages)
        {
            // Passing false runs the Skip flow, which may stop on an unfinished required page.
            // Passing true goes straight to the last page.
            if (!skipRequiredPages)
                OnSkip();
            else
                GoToPage(GetLastPageIndex());
        }

        private int GetLastPageIndex()
        {
            // With no pages this gives |0−1| = 1, which is why GoToPage checks the count first.
            return Math.Abs(GetPageCount() - 1);
        }

        private int GetCurrentPageIndex()
        {
            return Carousel.Position;
        }

        /// <summary>
        /// Page item of the current position
        /// </summary>
        /// <returns>Current <see cref="OnboardingItem"/></returns>
        public OnboardingItem GetCurrentPageItem()
        {
            // Prefers the carousel's CurrentItem and falls back to the item at the current
            // position.
            if (Carousel.CurrentItem is OnboardingItem onboardingItem)
                return onboardingItem;

            return GetPageItem(GetCurrentPageIndex());
        }

        public OnboardingItem GetPageItem(int index)
        {
            return ViewModel.Items[index];
        }

        int GetNextPageIndex()
        {
            // Stays on the last page instead of going past it. For example, with 5 pages, position
            // 4 gives 4.
            if (GetCurrentPageIndex() < GetLastPageIndex())
                return GetCurrentPageIndex() + 1;

            return GetCurrentPageIndex();
        }

        int GetPreviousPageIndex()
        {
            // Position 0 gives |−1| = 1, not a negative index.
            return Math.Abs(GetCurrentPageIndex() - 1);
        }

        private int GetPageCount()
        {
            // A missing view model or item list counts as 0 pages.
            return ViewModel?.Items?.Count ?? 0;
        }

        /// <summary>
        /// Is carousel fully visible?
        /// </summary>
        public bool IsPopulated { get; private set; } = false;

        /// <summary>
        /// Notifies the onboarding if the end of the onboarding has been reached.
        /// </summary>
        /// <returns>true if the user is at the last page of onboarding; otherwise, false</returns>
        public bool IsCurrentLastPage()
        {
            // Compares the carousel position with the last index. For example, with 3 pages this
            // is true only at position 2.
            return GetCurrentPageIndex() == GetLastPageIndex();
        }
    }
}
