/*
 * Binds the page to a ToolInfoListViewModel and sets it busy each time the page appears; a test
 * button stores a randomly numbered tool in the local database, then sets it busy again.
 */
using iPress.Models;
using iPress.ViewModels;
using iPress.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffLineForceRecordListPage : ContentPage
    {
        ToolInfoListViewModel _viewModel;
        bool _inited = false;
        public OffLineForceRecordListPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new ToolInfoListViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            {
                _viewModel.IsBusy = true;
            }
        }

        private async void GenerateTest_Clicked(object sender, System.EventArgs e)
        {
            // Next() is non-negative, so X8 gives eight zero-padded uppercase hex digits; 255
            // becomes "000000FF", and the name takes the last four, "00FF".
            string sn = new System.Random().Next().ToString("X8");
            var tool = new ToolInfo
            {
                Name = "TEST-" + sn.Substring(4),
                Sn = sn,
                PCBCount = 30000,
                AllCount = 30000,
                SubCount = 3000,
                ExpectForce = 700,
                ToolId = System.Guid.NewGuid()
            };
            // Instance is awaited first, then the insert on the result.
            await (await ZendelorDatabase.Instance).InsertToolInfoAsync(tool);

            _viewModel.IsBusy = true;
        }
    }
}
