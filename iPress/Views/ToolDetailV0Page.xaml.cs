/*
 * Shows a tool's readings as a list of rows, each with an ID label, a progress bar and a value
 * label, built in code rather than XAML. On appearing, the view model refreshes first. Then the
 * page either subscribes to the tool's Disconnected event or leaves at once if no tool is
 * connected. On disappearing it unsubscribes. A lost connection shows an alert and pops the page.
 * Forces_Clicked opens ForceRecordV0Page with the same view model.
 */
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
        /// <summary>
        /// Both constructors set this to the same object as BindingContext; the lifecycle handlers
        /// read IsConnected and Tool from it.
        /// </summary>
        ToolViewModel _viewModel;

        // First constructor
        public ToolDetailV0Page()
        {
            StyleId = "ToolDetailV0Page";
            InitializeComponent();
            LoadDataTemplate();
            BindingContext = _viewModel = new ToolViewModel();
        }
        // constructor with parameter
        public ToolDetailV0Page(ToolViewModel vm)
        {
            // Unlike the parameterless constructor, StyleId is not set here.
            InitializeComponent();
            LoadDataTemplate();
            BindingContext = _viewModel = vm;
        }

        #region XS Events
        protected override async void OnAppearing()  // from ContentPage
        {
            base.OnAppearing();
            await _viewModel.OnAppearingAsync();

            if (_viewModel.IsConnected)
            {
                // Removing before adding leaves exactly one subscription even when the page
                // appears several times, so one disconnect raises one alert.
                _viewModel.Tool.Disconnected -= Tool_Disconnected;
                _viewModel.Tool.Disconnected += Tool_Disconnected;
            }
            else // not connected
            {
                // This check runs only after OnAppearingAsync has finished, so the state it leaves
                // decides whether the page stays.
                await Navigation.PopAsync();
                return;
            }
        }

        private async void Tool_Disconnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            // The alert and the navigation are UI calls, so they are queued onto the main thread.
            Dispatcher.BeginInvokeOnMainThread(async () => // show on main thread
            {
                await PageHelper.AlartAsync(this, Resx.AppResources.ConnectionLost);
                await Navigation.PopAsync();
            });
        }

        protected override async void OnDisappearing() // from ContentPage
        {
            base.OnDisappearing();

            // Tool may be null here, so the unsubscribe is guarded.
            if (_viewModel?.Tool != null)
            {
                _viewModel.Tool.Disconnected -= Tool_Disconnected;
            }

            await Task.CompletedTask;
        }
        #endregion

        async void Forces_Clicked(object sender, System.EventArgs e)
        {
            // The pushed page gets this same view model instance rather than a copy.
            await Navigation.PushAsync(new ForceRecordV0Page(_viewModel));
        }


        private void LoadDataTemplate()
        {
            lstDatas.ItemTemplate = new DataTemplate(() =>
            {
                var viewCell = new ViewCell();

                var stack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = (Color)Application.Current.Resources["LightGreenColor"]
                };

                Label label = new Label
                {
                    Style = (Style)Application.Current.Resources["headerLabel"]
                };
                // For example, an Id of 3 shows as "ID3".
                label.SetBinding(Label.TextProperty, new Binding("Id", stringFormat: "ID{0}"));
                stack.Children.Add(label);

                ProgressBar progress = new ProgressBar
                {
                    BackgroundColor = (Color)Application.Current.Resources["DarkGreenColor"],
                    ProgressColor = Color.White,
                    VerticalOptions = LayoutOptions.Center
                };
                progress.SetBinding(ProgressBar.ProgressProperty, new Binding("Percent"));
                progress.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                // While the bound IsOK matches "false", the bar's colour changes from white to
                // red.
                DataTrigger trigger = new DataTrigger(typeof(ProgressBar))
                {
                    Binding = new Binding("IsOK"),
                    Value = "false"
                };
                trigger.Setters.Add(new Setter
                {
                    Property = ProgressBar.ProgressColorProperty,
                    Value = Color.Red
                });
                progress.Triggers.Add(trigger);
                stack.Children.Add(progress);

                label = new Label
                {
                    Style = (Style)Application.Current.Resources["valueLabel"]
                };
                label.SetBinding(Label.TextProperty, new Binding("ValueString"));
                // End keeps the value at the right edge while the progress bar fills the space
                // between.
                label.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
                stack.Children.Add(label);

                viewCell.View = stack;
                return viewCell;
            });
        }
    }
}
