/*
 * View cell whose switch runs the bound settings item's tap command on every toggle, passing the
 * item itself.
 */
using Plugin.SettingsPage.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Plugin.SettingsPage.ViewCells
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class SwitchViewCell : ViewCell
  {
    public SwitchViewCell()
    {
      InitializeComponent();
    }

    readonly System.EventHandler<ToggledEventArgs> ToggleHandler =
        (s, e) =>
        {
          Switch switchCell = s as Switch;
          // The item comes from the switch's own binding context rather than the cell's.
          if (switchCell != null && switchCell.BindingContext is SettingsItem item)
            item.TapCommand?.Execute(item);
        };

    protected override void OnBindingContextChanged()
    {
      if (BindingContext is SettingsItem item && item.TapCommand != null)
      {
        // Removing before adding keeps one subscription when the binding context changes
        // repeatedly.
        SettingsSwitch.Toggled -= ToggleHandler;
        SettingsSwitch.Toggled += ToggleHandler;
      }
      base.OnBindingContextChanged();
    }
  }
}
