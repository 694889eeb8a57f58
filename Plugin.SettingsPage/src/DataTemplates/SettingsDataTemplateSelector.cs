using Plugin.SettingsPage.Models;
using Plugin.SettingsPage.ViewCells;
using Xamarin.Forms;

namespace Plugin.SettingsPage.DataTemplates
{
    /// <summary>
    /// Picks the cell of a settings row: the tap-to-unlock cell for enable items, entry, number
    /// and image cells by cell type, a switch for an on/off value and a text cell otherwise.
    /// </summary>
    public class SettingsDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate enableTemplate = new DataTemplate(typeof(EnableSimpleTextViewCell));
        readonly DataTemplate entryTemplate = new DataTemplate(typeof(EntryViewCell));
        readonly DataTemplate numberTemplate = new DataTemplate(typeof(NumberViewCell));
        readonly DataTemplate imageTemplate = new DataTemplate(typeof(ImageViewCell));
        readonly DataTemplate switchTemplate = new DataTemplate(typeof(SwitchViewCell));
        readonly DataTemplate textTemplate = new DataTemplate(typeof(SimpleTextViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var settingsItem = item as SettingsItem;
            if (settingsItem is SettingsEnableItem)
            {
                return enableTemplate;
            }
            switch (settingsItem?.CellType)
            {
                case SettingsItem.SettingsType.EntryCell:
                    return entryTemplate;
                case SettingsItem.SettingsType.Number:
                    return numberTemplate;
                case SettingsItem.SettingsType.Img:
                case SettingsItem.SettingsType.HtmlContent:
                    return imageTemplate;
                default:
                    return settingsItem?.Value is bool ? switchTemplate : textTemplate;
            }
        }
    }
}
