/*
 * Backs a settings cell whose entry, on each text change, is capped at the length limit read from
 * Range (at most 11) and widened as the number grows.
 */
using System;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Plugin.SettingsPage.ViewCells
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class NumberViewCell: ViewCell
    {
        /// <summary>
        /// Per-digit width in units, larger on iOS.
        /// </summary>
        double digitsWidth = Device.RuntimePlatform.Equals ("iOS") ? 12 : 9;
        public NumberViewCell ()
        {
            InitializeComponent();
        }
        void NumberChanged(object sender, TextChangedEventArgs arg)
        {
            int maximum = 1;
            int.TryParse (Range.Text, out maximum);
            if (maximum > 11) maximum = 11;
            var length = arg.NewTextValue.Length;
            // Length is the number of digits in the number
            if (length >= 4 && length <= maximum) (sender as Entry).WidthRequest = length * 1.5 * digitsWidth;
            // Cutting the text re-raises TextChanged with the shortened value.
            if (length > maximum) {
                (sender as Entry).Text = arg.NewTextValue.Substring (0, maximum);
            }
        }
    }
}
