/*
 * Page bound to a search view model; pressing the search button raises SearchCompleted before the
 * page is popped, so handlers run while the page is still on the navigation stack.
 */
using System;
using iPress.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        public event EventHandler SearchCompleted;

        public SearchPage(SearchViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }

        async void Search_Clicked(object sender, EventArgs e)
        {
            SearchCompleted?.Invoke(this, EventArgs.Empty);
            await Navigation.PopAsync();
        }
    }
}
