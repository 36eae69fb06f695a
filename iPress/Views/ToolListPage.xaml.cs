/*
 * Code-behind for a page bound to a new ToolListViewModel that, on its first appearance only,
 * opens a privacy-policy page modally if privacy is not yet allowed and the UI culture is zh-CN.
 */
using System;

using Xamarin.Forms;

using iPress.Models;
using iPress.ViewModels;
using iPress.Views;
using Xamarin.Forms.Xaml;


namespace iPress.Views
{
    public partial class ToolListPage : ContentPage
    {
        ToolListViewModel _viewModel;
        /// <summary>
        /// Cleared on first appearance, so later reappearances skip the privacy check.
        /// </summary>
        bool _firstTime = true;

        public ToolListPage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new ToolListViewModel();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (_firstTime)
            {
                _firstTime = false;

                var settings = Services.Settings.Instance;
                var language = System.Globalization.CultureInfo.CurrentUICulture.Name;
                // The culture name must match "zh-CN" exactly; other Chinese cultures such as
                // zh-TW never get the prompt.
                if (!settings.AllowPrivacy && language == "zh-CN")
                {
                    await Navigation.PushModalAsync(new PrivacyPolicyPage());
                }
            }
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
