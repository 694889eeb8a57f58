/*
 * Content view bound to an EmptyModel, starting in the INIT state until SetModel replaces that
 * model.
 */
using LannoLix.Common.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoLix.Common.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmptyView : ContentView
    {
        public EmptyView() : base()
        {
            InitializeComponent();
            BindingContext = new EmptyModel(EmptyType.INIT);
        }

        internal EmptyView SetModel(EmptyModel model)
        {
            BindingContext = model;
            // Returning the same view allows chaining, as in new EmptyView().SetModel(model).
            return this;
        }
    }
}
