/*
 * A Grid wrapping the frame PageInfoFrame, whose shadow, margin and padding callers set, and
 * showing at most one swappable view inside PageInfo.
 */
using System.Collections.Generic;
using System.Xml.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace LannoLix.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PageInfoView : Grid
    {
        #region Properties

        /// <summary>
        /// The view AddActiveView last put in PageInfo, kept so it can be removed when replaced.
        /// </summary>
        View ActiveView;

        #endregion

        #region Init

        public void HasShadow(bool hasShadow)
        {
            this.PageInfoFrame.HasShadow = hasShadow;
        }

        public void SetPadding(Thickness padding)
        {
            this.Padding = padding;
        }


        public void SetInfoMargin(Thickness margin)
        {
            this.PageInfoFrame.Margin = margin;
        }


        /// <summary>
        /// The argument sets the frame's inner padding, whatever the parameter name says.
        /// </summary>
        public void SetInfoPadding(Thickness margin)
        {
            this.PageInfoFrame.Padding = margin;
        }

        public void AddActiveView(View view)
        {
            // Removing first keeps one active view in PageInfo; a null argument removes the old
            // view but leaves this field pointing at it.
            if (this.ActiveView != null)
            {
                this.PageInfo.Children.Remove(this.ActiveView);
            }

            if (view != null)
            {
                this.ActiveView = view;
                this.PageInfo.Children.Add(view);
            }
        }

        public PageInfoView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
