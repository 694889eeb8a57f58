// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts the
// Forms application; it makes the app current, starts it and shows its main page on the screen.
// When it pauses the pages on screen disappear, when it stops the app sleeps, and coming back
// resumes the app and lets the pages appear again.
using System.ComponentModel;
using System.Linq;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Page shownPage;

        public static int ToolbarResource { get; set; }

        public static int TabLayoutResource { get; set; }

        Xamarin.Forms.Application formsApplication;

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            formsApplication = application;
            Xamarin.Forms.Application.Current = application;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.SendStart();
            ShowMainPage();
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            RendererHost.Show(null, this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            stopped = true;
            formsApplication?.SendSleep();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (stopped)
                formsApplication?.SendResume();
            stopped = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused && formsApplication?.MainPage != null)
                RendererHost.Show(formsApplication.MainPage, this);
            paused = false;
        }

        bool paused, stopped;

        /// <summary>
        /// The back button goes to the Forms pages first: the top modal page, popped when it does not
        /// handle it, else the main page; the activity closes only when no page handles it.
        /// </summary>
        public override void OnBackPressed()
        {
            var mainPage = formsApplication?.MainPage;
            var modal = mainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    mainPage.Navigation.PopModalAsync();
                }
            }
            else if (mainPage?.SendBackButtonPressed() != true)
            {
                base.OnBackPressed();
            }
        }

        void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
            {
                ShowMainPage();
            }
        }

        /// <summary>Lays the main page out on the whole screen and lets it appear, as the platform does when it attaches a page.</summary>
        void ShowMainPage()
        {
            var page = formsApplication.MainPage;
            if (page == shownPage)
            {
                return;
            }
            shownPage?.SendDisappearing();
            shownPage = page;
            if (page != null)
            {
                HeadlessPlatform.Attach(page);
                page.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
                page.SendAppearing();
            }
        }
    }
}
