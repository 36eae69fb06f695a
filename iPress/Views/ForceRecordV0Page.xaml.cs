/*
 * A XAML page that takes its ToolViewModel from the caller and binds its controls to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using iPress.Models;
using iPress.ViewModels;

namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceRecordV0Page : ContentPage
    {
        ToolViewModel _viewModel;
        public ForceRecordV0Page(ToolViewModel vm)
        {
            InitializeComponent();

            // The same instance serves as the binding source and is kept in the field.
            BindingContext = _viewModel = vm;
        }
    }
}
