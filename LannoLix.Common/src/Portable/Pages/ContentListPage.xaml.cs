/*
 * Shows a list of content rows and switches its layout between portrait and landscape. The list's
 * XAML header (a page info view) and footer (an empty-state view) are captured once in the
 * constructor, because both are later set to null and must be restored from these fields. The
 * footer is attached when the bound BaseModel items are empty and removed when they are not. This
 * check reruns whenever a row appears or disappears, and whenever PageCallback receives an
 * EmptyModel. OnSizeAllocated puts the page info in the list header in portrait or in a side
 * column in landscape, and sizes the empty view to fill the remaining height.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LannoLix.Portable.Views;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LannoLix.Common.Views;
using LannoLix.Portable.ViewCells;
using LannoLix.Util.Helpers;
using Forum.Models;
using LannoLix.Portable.ViewModels;
using Xamarin.Essentials;
using Plugin.Compass;
using System.Collections.Generic;
using LannoLix.Portable.Helpers;

namespace LannoLix.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentListPage : ContentPage
    {
        /// <summary>
        /// Header and footer as built from the XAML, kept here so they can be reattached after
        /// being cleared.
        /// </summary>
        object mHeader, mFooter;
        /// <summary>
        /// Last allocated size, so the layout is rebuilt only when the size actually changes.
        /// </summary>
        double width, height;

        public ContentListPage()
        {
            InitializeComponent();

            mHeader = mListView.Header;
            mListView.RowHeight = AppConfigResources.ContentImageListRowHeight;

            if (mHeader is PageInfoView view)
            {
                view.HasShadow(true);
                view.SetPadding(
                    new Thickness(0, 0, 0, 2));
            }

            PageInfoViewStack.HasShadow(true);
            PageInfoViewStack.SetPadding(
                new Thickness(0, 0, 2, 0));

            mListView.BackgroundColor = Color.White;

            mFooter = mListView.Footer;

            mListView.ItemAppearing += ItemVisibility;
            mListView.ItemDisappearing += ItemVisibility;
        }

        void ItemVisibility(object sender, ItemVisibilityEventArgs e)
        {
            CheckEmptyList();
        }

        private void CheckEmptyList()
        {
            // When ItemsSource is not an IEnumerable<BaseModel>, including when it is null, the
            // footer is left as it is.
            if (mListView.ItemsSource is IEnumerable<BaseModel> models)
            {
                if (models.Count() == 0)
                    mListView.Footer = mFooter;
                else
                    mListView.Footer = null;
            }
        }

        public void PageCallback(object model)
        {
            if (model is EmptyModel empty)
            {
                CheckEmptyList();
                if (mListView.Footer is EmptyView view)
                {
                    // A loading-type model ends the pull-to-refresh indicator before the empty
                    // view is given the model.
                    if (empty.EmptyType == EmptyType.LOADING)
                        mListView.IsRefreshing = false;

                    view.SetModel(empty);
                }
            }
        }

        public ListView GetListView()
        {
            return mListView;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // A square size counts as landscape. Portrait collapses the side column and moves
                // the page info into the list header. For example, with height 800 and a header
                // ratio of 4, the header gets 200 and the empty view 600.
                if (height > width)
                {
                    LayoutGrid.ColumnDefinitions[0] = new ColumnDefinition
                    {
                        Width = new GridLength(0, GridUnitType.Absolute)
                    };

                    double headerHeight = height / AppConfigResources.ContentListHeaderHeightRatioPortrait;

                    if (mHeader is PageInfoView view)
                    {
                        view.HeightRequest = headerHeight;
                        mListView.Header = mHeader;
                    }

                    if(mFooter is EmptyView emptyView)
                        emptyView.HeightRequest = height - headerHeight;
                }
                else
                {
                    LayoutGrid.ColumnDefinitions[0] = new ColumnDefinition
                    {
                        Width = new GridLength(50, GridUnitType.Star)
                    };

                    // In landscape the page info sits in the 50-star side column, so the list
                    // header is removed and the empty view gets the full height.
                    mListView.Header = null;

                    if (mFooter is EmptyView emptyView)
                        emptyView.HeightRequest = height;
                }
            }
        }
    }
}
