/*
 * Colours an entry's text red while its content fails a simple email pattern, and back to the
 * default colour once it passes. InputChanged runs on each text change, acts only when the entry
 * uses the email keyboard, and hands the test to CheckEmail, which can also be called directly.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Plugin.SettingsPage.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntryViewCell : ViewCell
    {
        public EntryViewCell()
        {
            InitializeComponent();
        }
        void InputChanged(object sender, TextChangedEventArgs arg)
        {
            // Entries with any other keyboard are not validated and keep their current colour.
            if ((sender as Entry).Keyboard.Equals(Xamarin.Forms.Keyboard.Email))
            {
                //check for valid email address
                if (!CheckEmail(arg.NewTextValue))
                {
                    (sender as Entry).TextColor = Color.Red;
                }
                else (sender as Entry).TextColor = Color.Default;
            }
        }
        public bool CheckEmail(string value)
        {
            if (value == null)
            {
                return false;
            }
            string inputEmail = value;
            Regex regex = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$");
            Match match = regex.Match(inputEmail);
            return match.Success;
        }
    }
}
