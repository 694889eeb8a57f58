/*
 * Shows a loading or error screen by binding the page to a LoadingPageModel, and can start loading
 * the app once the page is shown. The config constructor sets the background image and accent
 * color, and SetError swaps in an error model, returning the page so calls can be chained.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LannoLix.Common.Models;
using LannoLix.Common.Services;
using LannoLix.Util.Helpers;
using LannoLix.Portable;

namespace LannoLix.Common.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        /// <summary>
        /// Only the config constructor sets this, so a page built without arguments never starts
        /// loading the app.
        /// </summary>
        bool LoadApp;
        public LoadingPage()
        {
            InitializeComponent();
        }
        public LoadingPage(BaseConfig config, bool loadApp = false, bool fullscreen = true)
        {
            InitializeComponent();

            LoadApp = loadApp;

            // Full screen means the navigation bar is hidden.
            NavigationPage.SetHasNavigationBar(this, !fullscreen);

            BindingContext = new LoadingPageModel(EmptyType.LOADING)
            {
                BackgroundImage = config?.FeatureImage,
                LoadingColor = ColorHelper.ColorValidateHexColorAndAlpha(config?.ColorAccent, Color.Accent, 0.7)
            };
        }
        public LoadingPage SetError(string title, string message)
        {
            // The new model replaces the whole context, so the background image and loading color
            // from the config are not carried over.
            BindingContext = new LoadingPageModel(EmptyType.ERROR)
            {
                Title = title,
                Description = message
            };
            return this;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, so coming back to the page calls LoadApp again.
            if (LoadApp)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await LannoLixImpl.LoadApp();
                });
        }
    }
}
