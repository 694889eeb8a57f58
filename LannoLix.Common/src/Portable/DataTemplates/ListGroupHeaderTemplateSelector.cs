/*
 * Chooses a list cell template from the item's runtime type. MenuHeader and GameListHeader items
 * get MenuHeaderViewCell, and MenuSection and GameListSection items get MenuSectionViewCell. Any
 * other item gets a plain ViewCell. All three templates are created once in the constructor and
 * reused for every item.
 */
using Xamarin.Forms;

using LannoLix.Portable.ViewCells;
using LannoLix.Common.Models;

namespace LannoLix.Portable.DataTemplates
{
    public class ListGroupHeaderTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate HeaderDataTemplate;
        readonly DataTemplate SectionDataTemplate;
        readonly DataTemplate ItemDataTemplate;

        public ListGroupHeaderTemplateSelector()
        {
            HeaderDataTemplate = new DataTemplate(typeof(MenuHeaderViewCell));
            SectionDataTemplate = new DataTemplate(typeof(MenuSectionViewCell));
            ItemDataTemplate = new DataTemplate(typeof(ViewCell));

        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is MenuHeader)
            {
                return HeaderDataTemplate;
            }

            if (item is MenuSection)
            {
                return SectionDataTemplate;
            }
			
            if (item is GameListHeader)
            {
                return HeaderDataTemplate;
            }

            if (item is GameListSection)
            {
                return SectionDataTemplate;
            }

            // A null item matches none of the type checks and also falls through to this plain
            // template.
            return ItemDataTemplate;
        }
    }

}
