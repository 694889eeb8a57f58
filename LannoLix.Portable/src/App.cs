using Xamarin.Forms;

namespace LannoLix.Portable
{
    /// <summary>
    /// Xamarin.Forms entry point; lifecycle work is handed to LannoLixImpl, passing this instance
    /// and its type.
    /// </summary>
    public class App : Application
    {
        public App ()
        {
            LannoLix.Common.LannoLixImpl.InitializeApp(this,typeof(App));
        }

        protected override void OnStart ()
        {
            base.OnStart();
            // Runs after the base start handler.
            Common.LannoLixImpl.OnAppStart();
        }

        protected override void OnSleep ()
        {
            // Runs before the base sleep handler.
            Common.LannoLixImpl.OnAppSleep();
			base.OnSleep ();
        }
    }
}
