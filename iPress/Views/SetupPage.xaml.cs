/*
 * Code-behind for the setup page: builds the XAML layout, binds it to a new SetupViewModel, and
 * shows a language-switch alert whenever the language picker's selection changes.
 */
using iPress.Models;
using iPress.Resx;
using iPress.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetupPage : ContentPage
    {
        public SetupPage()
        {
            InitializeComponent();
            BindingContext = new SetupViewModel();

            // This handler only shows the alert; it does not change the language itself.
            language_picker.SelectedIndexChanged += async(s,e)=> {             
                await PageHelper.AlartAsync(this,AppResources.SwitchLanguageAlart);     
            };
        }
    }
}
