/*
 * Sets the bound SettingsEnableItem's Value to true once the cell is tapped a required number of
 * times in quick succession. The item arrives through the binding context or SetUnlockItem, and
 * the tap handler counts consecutive taps, restarting the count when the gap since the previous
 * tap reaches the item's tolerance.
 */
using Plugin.SettingsPage.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Plugin.SettingsPage.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnableSimpleTextViewCell : ViewCell
    {
        SettingsEnableItem item;

        /// <summary>
        /// Null means no run is in progress, so the next tap always counts as continuing one.
        /// </summary>
        DateTime? LastTap = null;
        byte NumberOfTaps = 0;

        public EnableSimpleTextViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set the internal SettingsEnableItem object
        /// </summary>
        /// <param name="item"></param>
        public void SetUnlockItem(SettingsEnableItem item)
        {
            this.item = item;
        }

        /// <summary>
        /// Called when the binding context/passed in setting item object changes
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            var item = BindingContext as SettingsEnableItem;
            if (item != null)
                SetUnlockItem(item);

            base.OnBindingContextChanged();
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var i = item;
            if (i != null)
            {
                // Example: with ToleranceInMs 500 and NumberOfTapsRequired 3, taps 200 ms apart
                // raise the count to 2, and the third tap sets Value.
                if (LastTap == null || (DateTime.Now - LastTap.Value).TotalMilliseconds < i.ToleranceInMs)
                {
                    if (NumberOfTaps == i.NumberOfTapsRequired - 1)
                    {
                        item.Value = true;

                        // Clearing both fields lets a later sequence start from zero.
                        NumberOfTaps = 0;
                        LastTap = null;
                        return;
                    }

                    NumberOfTaps++;
                    LastTap = DateTime.Now;
                }
                else
                {
                    // A tap arriving too late counts as the first tap of a new run.
                    NumberOfTaps = 1;
                    LastTap = DateTime.Now;
                }
            }
        }
    }
}
