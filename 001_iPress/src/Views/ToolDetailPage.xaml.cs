using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iPress.ViewModels;
using Plugin.BLE.Abstractions.Extensions;
using iPress.Resx;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.EventArgs;

namespace iPress.Views
{
    public partial class ToolDetailPage : ContentPage
    {
        ToolViewModel _viewModel;

        public ToolDetailPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new ToolViewModel();
        }

        public ToolDetailPage( ToolViewModel vm)
        {
            InitializeComponent();
            
            BindingContext = _viewModel = vm;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel?.OnAppearingAsync();
            // A tool that is not connected leaves the page before the disconnect handler is
            // attached.
            if ( !_viewModel.IsConnected )
            {
                await Navigation.PopAsync();
                return;
            }

            // Removing before adding keeps exactly one subscription, since the page can appear
            // several times while it is still alive and each appearance would otherwise stack
            // another handler.
            _viewModel.Tool.Disconnected -= Tool_Disconnected;
            _viewModel.Tool.Disconnected += Tool_Disconnected;

        }

        private void Tool_Disconnected(object sender, DeviceEventArgs e)
        {
            // The Disconnected event may arrive off the UI thread, and the alert and navigation
            // must run on the main thread.
            Dispatcher.BeginInvokeOnMainThread( async () =>
            {
                await PageHelper.AlartAsync(this,
                    AppResources.ConnectionLost);
                await Navigation.PopAsync();
            });
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_viewModel?.Tool !=null)
            { 
                // Detaching here stops a disconnect from showing an alert or popping after the
                // page has gone.
                _viewModel.Tool.Disconnected -= Tool_Disconnected;

            }
            await Task.CompletedTask;
        }

        private void ButtonAddCountAll55_Clicked(object sender, EventArgs e)
        {
            _viewModel.Tool.AllCount += 543;
        }
    }
}
