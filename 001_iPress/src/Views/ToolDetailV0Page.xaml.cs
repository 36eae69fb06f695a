using iPress.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iPress.Services;

namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolDetailV0Page : ContentPage
    {
        ToolViewModel _viewModel;

        // First constructor
        public ToolDetailV0Page()
        {
            InitializeComponent();
            BindingContext = _viewModel = new ToolViewModel();
        }
        // constructor with parameter
        public ToolDetailV0Page(ToolViewModel vm)
        {
            InitializeComponent();
            BindingContext = _viewModel = vm;
        }

        #region XS Events
        /// <summary>
        /// The data loads first, because connection state is read only after the view model's
        /// appearing work completes.
        /// </summary>
        protected override async void OnAppearing()  // from ContentPage
        {
            base.OnAppearing();
            await _viewModel.OnAppearingAsync();

            if (_viewModel.IsConnected)
            {
                // Removing before adding keeps exactly one subscription when the page appears
                // again, so a single disconnect raises only one alert and one pop.
                _viewModel.Tool.Disconnected -= Tool_Disconnected;
                _viewModel.Tool.Disconnected += Tool_Disconnected;
            }
            else // not connected
            {
                await Navigation.PopAsync();
                return;
            }
        }

        private async void Tool_Disconnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            // The disconnect event can arrive off the UI thread, so the alert and navigation are
            // marshalled to the main thread.
            Dispatcher.BeginInvokeOnMainThread(async () => // show on main thread
            {
                await PageHelper.AlartAsync(this, Resx.AppResources.ConnectionLost);
                await Navigation.PopAsync();
            });
        }

        protected override async void OnDisappearing() // from ContentPage
        {
            base.OnDisappearing();

            // The null check lets the page disappear safely when no tool was ever loaded;
            // unsubscribing stops alerts once the page is gone.
            if (_viewModel?.Tool != null)
            {
                _viewModel.Tool.Disconnected -= Tool_Disconnected;
            }

            await Task.CompletedTask;
        }
        #endregion
    }
}
