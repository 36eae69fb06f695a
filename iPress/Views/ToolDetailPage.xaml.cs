/*
 * Builds and drives a detail screen for one connected tool. Both constructors load the XAML and
 * build the page body, then assign the view model as the binding context. The body is a stack of
 * labels, buttons and switches, each bound by path to a view model property or command, so the
 * view model does the edits and the page only displays them. On appearing, the page lets the view
 * model refresh and leaves if no tool is connected. While shown, it listens for the tool's
 * disconnect so it can alert the user and leave.
 */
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
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ToolDetailPage : ContentPage
    {
        /// <summary>
        /// Holds the page's binding context; the force record page receives this same instance.
        /// </summary>
        ToolViewModel _viewModel;

        public ToolDetailPage()
        {
            // Must run before ApplyDetailLayout, because that method binds BatteryItem, which
            // InitializeComponent creates from the XAML.
            InitializeComponent();
            ApplyDetailLayout();
            // The bindings made in ApplyDetailLayout resolve once this context is set, so each one
            // reads from this view model.
            BindingContext = _viewModel = new ToolViewModel();
        }

        public ToolDetailPage( ToolViewModel vm)
        {
            InitializeComponent();
            ApplyDetailLayout();

            BindingContext = _viewModel = vm;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The view model refreshes before the connection check, so IsConnected reflects its
            // latest state.
            await _viewModel?.OnAppearingAsync();
            if ( !_viewModel.IsConnected )
            {
                await Navigation.PopAsync();
                return;
            }

            // Removing the handler before adding it keeps one subscription. This page appears
            // again, for example after returning from the force record page, and would otherwise
            // alert once per appearance on a single disconnect.
            _viewModel.Tool.Disconnected -= Tool_Disconnected;
            _viewModel.Tool.Disconnected += Tool_Disconnected;

        }

        private void Tool_Disconnected(object sender, DeviceEventArgs e)
        {
            // The alert and the navigation touch the UI, so they are queued onto the main thread.
            // The pop waits until the user closes the alert.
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
                // Pushing the force record page also triggers this method, so the handler is
                // dropped there too and added back by OnAppearing on return.
                _viewModel.Tool.Disconnected -= Tool_Disconnected;

            }
            await Task.CompletedTask;
        }

        async void Forces_Clicked(object sender, EventArgs e)
        {
            // Passing the same view model lets the force record page work on the same Tool object.
            await Navigation.PushAsync(new ForceRecordPage(_viewModel));
        }

        private void ButtonAddCountAll55_Clicked(object sender, EventArgs e)
        {
            // Changes the tool's all-count directly rather than through ChangeCountAllCommand;
            // countAllButton shows this same property.
            _viewModel.Tool.AllCount += 543;
        }

        /// <summary>
        /// Builds the body in code and binds every element by property path. Assigning Content at
        /// the end replaces any body the XAML set, while BatteryItem is bound separately.
        /// </summary>
        private void ApplyDetailLayout()
        {
            this.SetBinding(Page.TitleProperty, nameof(ToolViewModel.Name));
            BatteryItem.SetBinding(MenuItem.TextProperty, "Tool.PowerLevel");

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ToolViewModel.IsBusy));

            var details = new StackLayout();
            // When the tool is not connected, disabling this container disables every control
            // placed inside it.
            details.SetBinding(VisualElement.IsEnabledProperty, "Tool.IsConnected");

            var serviceWarning = new Label();
            serviceWarning.SetBinding(VisualElement.IsVisibleProperty, "Tool.NeedService");

            var modelButton = new Button();
            modelButton.SetBinding(Button.CommandProperty, nameof(ToolViewModel.ChangeModelCommand));
            modelButton.SetBinding(Button.TextProperty, "Tool.Model");

            var snButton = new Button();
            snButton.SetBinding(Button.CommandProperty, nameof(ToolViewModel.ChangeSnCommand));
            snButton.SetBinding(Button.TextProperty, "Tool.Sn");

            var serviceTimeButton = new Button();
            serviceTimeButton.SetBinding(Button.CommandProperty, nameof(ToolViewModel.MaintainCommand));
            serviceTimeButton.SetBinding(Button.TextProperty, "Tool.ServiceTime");

            var serviceTimeWarning = new Label();
            serviceTimeWarning.SetBinding(VisualElement.IsVisibleProperty, "Tool.NeedService");

            var hardVersionLabel = new Label();
            hardVersionLabel.SetBinding(Label.TextProperty, "Tool.HardVersion");

            var softVersionLabel = new Label();
            softVersionLabel.SetBinding(Label.TextProperty, "Tool.SoftVersion");

            var useSensorSwitch = new Switch();
            // The sensor switch shows only when the tool offers the option.
            useSensorSwitch.SetBinding(VisualElement.IsVisibleProperty, "Tool.ShowUseSensorOption");
            useSensorSwitch.SetBinding(Switch.IsToggledProperty, "Tool.UseSensor");

            var timeButton = new Button();
            timeButton.SetBinding(Button.CommandProperty, nameof(ToolViewModel.SetTimeCommand));
            // The clock button shows the RTC warning text, and the label below shows the tool's
            // current time only while IsRtcWarning is true.
            timeButton.SetBinding(Button.TextProperty, "Tool.RtcWarning");

            var rtcWarningLabel = new Label();
            rtcWarningLabel.SetBinding(VisualElement.IsVisibleProperty, "Tool.IsRtcWarning");
            rtcWarningLabel.SetBinding(Label.TextProperty, "Tool.Now");

            var serviceCountButton = new Button();
            serviceCountButton.SetBinding(Button.CommandProperty, nameof(ToolViewModel.ChangeServiceCountCommand));
            serviceCountButton.SetBinding(Button.TextProperty, "Tool.ServiceCount");

            var countLabel = new Label();
            countLabel.SetBinding(Label.TextProperty, "Tool.Count");

            var countWarning = new Label();
            countWarning.SetBinding(VisualElement.IsVisibleProperty, "Tool.NeedService");

            var countAllButton = new Button();
            countAllButton.SetBinding(Button.CommandProperty, nameof(ToolViewModel.ChangeCountAllCommand));
            countAllButton.SetBinding(Button.TextProperty, "Tool.AllCount");

            var ratedPresureSwitch = new Switch();
            ratedPresureSwitch.SetBinding(Switch.IsToggledProperty, "Tool.UseRatedPresure");

            var expectForceButton = new Button();
            expectForceButton.SetBinding(Button.CommandProperty, nameof(ToolViewModel.ChangeExpectForceCommand));
            expectForceButton.SetBinding(Button.TextProperty, "Tool.ExpectForceString");
            // The expected force stays visible but can only be changed while the rated pressure
            // switch is off, when the expected force is what records are checked against.
            expectForceButton.SetBinding(VisualElement.IsEnabledProperty, "Tool.UseRatedPresure", converter: new Resources.InverseBoolConverter());

            var ratedPresureButton = new Button();
            // This button shows only while the rated pressure switch is on. It mirrors the
            // expected force button, which is enabled only while the switch is off.
            ratedPresureButton.SetBinding(VisualElement.IsVisibleProperty, "Tool.UseRatedPresure");
            ratedPresureButton.SetBinding(Button.CommandProperty, nameof(ToolViewModel.ChangeRatedPresureCommand));
            ratedPresureButton.SetBinding(Button.TextProperty, "Tool.RatedPresureString");

            details.Children.Add(serviceWarning);
            details.Children.Add(modelButton);
            details.Children.Add(snButton);
            details.Children.Add(serviceTimeButton);
            details.Children.Add(serviceTimeWarning);
            details.Children.Add(hardVersionLabel);
            details.Children.Add(softVersionLabel);
            details.Children.Add(useSensorSwitch);
            details.Children.Add(timeButton);
            details.Children.Add(rtcWarningLabel);
            details.Children.Add(serviceCountButton);
            details.Children.Add(countLabel);
            details.Children.Add(countWarning);
            details.Children.Add(countAllButton);
            details.Children.Add(ratedPresureSwitch);
            details.Children.Add(expectForceButton);
            details.Children.Add(ratedPresureButton);

            // The busy indicator sits outside the scroll view, so it stays at the top while the
            // details scroll.
            var root = new StackLayout();
            root.Children.Add(busyIndicator);
            root.Children.Add(new ScrollView { Content = details });

            Content = root;
        }
    }
}
