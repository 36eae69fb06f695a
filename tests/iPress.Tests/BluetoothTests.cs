/*
 * Drives the app's Bluetooth flow against the simulated radio. Scan starts the app and pulls the
 * tool list to refresh. Open builds on it by selecting one tool and waiting for its detail view
 * model to connect, and most tests start from one of these two. The radio, Dialogs and Permissions
 * are static and shared by every test, so a test that turns the radio off or denies a permission
 * puts it back in a finally block. Answer queues a dialog answer before it runs a command, then
 * waits for the result.
 */
using System.Linq;
using System.Threading.Tasks;
using iPress.ViewModels;
using iPress.Views;
using Plugin.BLE.Simulation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace iPress.Tests
{
    public class BluetoothTests
    {
        static async Task<(Droid.MainActivity, ToolListViewModel)> Scan()
        {
            var activity = AppHost.Start();
            var page = activity.Shown<ToolListPage>();
            var vm = (ToolListViewModel)page.BindingContext;
            // Pulling to refresh, as the renderer reports it.
            ((IVisualElementController)page.Content).SetValueFromRenderer(RefreshView.IsRefreshingProperty, true);
            // IsBusy stays true while the scan runs, so once it clears the list holds every tool
            // found. AppHost.Until fails the test after 10 seconds.
            await AppHost.Until(() => !vm.IsBusy);
            return (activity, vm);
        }

        internal static async Task<(Droid.MainActivity, ToolViewModel)> Open(SimulatedTool tool)
        {
            var (activity, list) = await Scan();
            // Single throws if the scan missed the tool or listed it twice, which fails the test
            // at this point.
            var vm = list.Tools.Single(t => t.Id == tool.Id);
            // Selecting a tool is what opens its detail page and starts the connection.
            list.SelectedTool = vm;
            // Waiting for IsBusy as well as IsConnected means each caller starts with no command
            // of the view model still running.
            await AppHost.Until(() => vm.IsConnected && !vm.IsBusy);
            return (activity, vm);
        }

        [Fact]
        public async Task PullToRefreshListsTheToolsFoundAndLeavesOutOtherDevices()
        {
            var (activity, vm) = await Scan();

            var names = vm.Tools.Select(t => t.Name).ToList();
            Assert.Contains("ZDL-Press-01", names);
            Assert.Contains("HC-08 Press", names);
            Assert.DoesNotContain("Headset", names);
            // The refresh indicator must be cleared once the scan ends, or the spinner would stay
            // on.
            Assert.False(((RefreshView)activity.Shown<ToolListPage>().Content).IsRefreshing);
        }

        [Theory]
        [InlineData("denied", "Alert: Scanning for tools needs the location permission\nAlert: Permission denied: cannot scan for tools")]
        [InlineData("off", "Alert: Please turn on Bluetooth")]
        [InlineData("busy", "Alert: Bluetooth is busy scanning")]
        public async Task NoScanWhenItCannotRun(string why, string alert)
        {
            var activity = AppHost.Start();
            var page = activity.Shown<ToolListPage>();
            var vm = (ToolListViewModel)page.BindingContext;
            // A completed task by default lets the finally block await scan in every case, not
            // only the busy one.
            var scan = Task.CompletedTask;
            if (why == "denied")
                Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Denied);
            if (why == "off")
                AppHost.Radio.IsOn = false;
            if (why == "busy")
                scan = AppHost.Radio.StartScanningForDevicesAsync();
            try
            {
                vm.RefreshToolsCommand.Execute(null);
                await AppHost.Until(() => !vm.IsBusy);
                // Start clears Dialogs.Shown, so the joined text holds only this test's alerts, in
                // order. The denied case expects two alerts: the reason first, then the refusal.
                Assert.Equal(alert, string.Join("\n", Dialogs.Shown));
            }
            finally
            {
                // The radio and the permission are shared by all tests, so they are reset here
                // even when an assertion above fails.
                Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Granted);
                AppHost.Radio.IsOn = true;
                await scan;
            }
        }

        [Fact]
        public async Task DetailPageReadsTheToolAndWritesEachKindOfEdit()
        {
            var tool = AppHost.AddTool();
            // The value is set before the tool is opened, so it is what the app reads. It shows up
            // later as 680 Bar.
            tool.RatedPresure = 680;
            var (activity, vm) = await Open(tool);
            var page = activity.Shown<ToolDetailPage>();
            Assert.Equal(tool.Name, page.Title);
            Assert.Equal("77%", page.ToolbarItems[0].Text);
            Assert.Equal("ZP-300", vm.Tool.Model);
            Assert.Equal(45, vm.Tool.AllCount);
            Assert.Equal("700 Bar", vm.Tool.ExpectForceString);

            // The layout's rows: model is the second, expected force the sixteenth.
            var rows = ((StackLayout)((ScrollView)((StackLayout)page.Content).Children[1]).Content).Children;
            // The expected force row must be enabled before its edit is tried.
            Assert.True(rows[15].IsEnabled);
            await Answer(vm.ChangeModelCommand, "ZP-310", () => vm.Tool.Model == "ZP-310");
            Assert.Equal("ZP-310", tool.Model);
            Assert.Equal("ZP-310", ((Button)rows[1]).Text);

            // A null answer cancels the prompt. With no change to await, Answer waits 200 ms, and
            // the serial number must not have changed in that time.
            await Answer(vm.ChangeSnCommand, null);
            Assert.Equal(tool.Sn, vm.Tool.Sn);

            // Zero is refused with an alert, and the tool keeps its 5000 from AddTool.
            await Answer(vm.ChangeServiceCountCommand, "0");
            Assert.Equal("Alert: The value must be at least 1", Dialogs.Shown.Last());
            Assert.Equal(5000, tool.ServiceCount);

            // Entering 72.5 leaves 72.5 in the view model, while the tool receives ten times that,
            // 725. The display string shows 725 Bar.
            await Answer(vm.ChangeExpectForceCommand, "72.5", () => vm.Tool.ExpectForce == 72.5);
            Assert.Equal(725, tool.ExpectForce);
            Assert.Equal("725 Bar", vm.Tool.ExpectForceString);

            // Declining the maintenance prompt leaves the count at 45, and confirming it resets
            // the count to 0.
            await Answer(vm.MaintainCommand, false);
            Assert.Equal(45, tool.Count);
            await Answer(vm.MaintainCommand, true, () => vm.Tool.Count == 0);
            Assert.Equal(0, tool.Count);

            // With the rated pressure switch (the fifteenth row) on, the last row shows it.
            ((Switch)rows[14]).IsToggled = true;
            // The switch writes to the tool through the connection, so the test waits for the
            // write to land before it reads the row.
            await AppHost.Until(() => tool.UseRatedPresure);
            var ratedPresure = (Button)rows[16];
            Assert.True(ratedPresure.IsVisible);
            Assert.Equal("680 Bar", ratedPresure.Text);
            await Answer(vm.ChangeRatedPresureCommand, "700", () => vm.Tool.RatedPresure == 700);
            Assert.Equal("700 Bar", ratedPresure.Text);

            // Setup's pressure unit, then back to the Tools page, which reads the tool again.
            Shell.Current.CurrentItem = Shell.Current.Items[2];
            ((SetupViewModel)activity.Shown<SetupPage>().BindingContext).PresureUnit = "MPa";
            try
            {
                Shell.Current.CurrentItem = Shell.Current.Items[0];
                // Going back to Tools must show the same detail page, still on top of that tab's
                // stack, not a new one.
                Assert.Same(page, activity.CurrentPage);
                // The rated pressure of 700 Bar reads as 70 MPa after the unit change, because 10
                // bar make 1 MPa.
                await AppHost.Until(() => ratedPresure.Text == "70 MPa");
            }
            finally
            {
                // The unit is put back for later tests, which expect Bar, even when an assertion
                // above failed.
                new SetupViewModel().PresureUnit = "Bar";
            }
        }

        /// <summary>
        /// Runs a command, answers its dialog, and waits for the tool to change (or, with no
        /// change awaited, a moment for a write that should not come).
        /// </summary>
        static async Task Answer(Command command, object answer, System.Func<bool> changed = null)
        {
            // The count is taken first, so the wait below looks only for a dialog that this
            // command shows.
            int shown = Dialogs.Shown.Count;
            // The answer has to be queued before Execute, so it is waiting when the dialog
            // appears.
            Dialogs.Answers.Enqueue(answer);
            command.Execute(null);
            await AppHost.Until(() => Dialogs.Shown.Count > shown);
            if (changed != null)
                await AppHost.Until(changed);
            else
                await Task.Delay(200);
        }

        [Fact]
        public async Task DroppedConnectionAlertsAndGoesBack()
        {
            var tool = AppHost.AddTool();
            var (activity, vm) = await Open(tool);

            // Dropping the link from the radio side is the case under test. No call in the app
            // asks for it.
            AppHost.Radio.Drop(tool);

            // The app has to leave the detail page on its own and show the Connection lost alert.
            await AppHost.Until(() => activity.CurrentPage is ToolListPage);
            Assert.Equal("Alert: Connection lost", Dialogs.Shown.Last());
            Assert.False(vm.IsConnected);
        }

        [Theory]
        [InlineData("V1")]
        [InlineData("HC08")]
        public async Task FailedConnectGoesBackToTheList(string kind)
        {
            var tool = AppHost.AddTool(kind);
            var (activity, list) = await Scan();
            var vm = list.Tools.Single(t => t.Id == tool.Id);
            // The radio is turned off only after the scan, so the tool is listed but the
            // connection to it fails.
            AppHost.Radio.IsOn = false;
            try
            {
                list.SelectedTool = vm;
                // The detail page is pushed at once, before connecting, so the stack holds two
                // pages here and is back to one after the failure.
                Assert.Equal(2, Shell.Current.Navigation.NavigationStack.Count);
                await AppHost.Until(() => activity.CurrentPage is ToolListPage && Shell.Current.Navigation.NavigationStack.Count == 1);
                Assert.False(vm.IsConnected);
            }
            finally
            {
                AppHost.Radio.IsOn = true;
            }
        }

        [Fact]
        public async Task HC08ToolListsItsReadingsAsTheyArrive()
        {
            // With a history of zero crimps, Records starts empty, and a count of 2 means exactly
            // the two crimps below.
            var tool = AppHost.AddTool("HC08", 0);
            var (activity, vm) = await Open(tool);
            var page = activity.Shown<ToolDetailV0Page>();

            tool.Crimp(650);
            tool.Crimp(200);

            await AppHost.Until(() => vm.Records.Count == 2);
            Assert.Equal(new[] { "650 Bar", "200 Bar" }, vm.Records.Select(r => r.ValueString));
            // The 650 reading counts as OK and the 200 reading does not.
            Assert.Equal(new[] { true, false }, vm.Records.Select(r => r.IsOK));
            // The list shows the view model's own collection, so readings appear as they are
            // added, without the source being set again.
            Assert.Same(vm.Records, ((ListView)page.Content).ItemsSource);

            // The first toolbar item opens the record page, which shares this view model.
            page.Click(0);
            await AppHost.Until(() => activity.CurrentPage is ForceRecordV0Page);
            Assert.Same(vm, activity.CurrentPage.BindingContext);
        }
    }
}
