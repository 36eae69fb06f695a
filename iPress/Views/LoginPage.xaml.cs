/*
 * Builds the login page from compiled XAML, then binds its controls to the view model exposed by
 * LoginViewModel.Instance.
 */
using iPress.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            BindingContext = LoginViewModel.Instance;
        }
    }
}
