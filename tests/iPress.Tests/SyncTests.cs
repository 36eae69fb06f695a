/*
 * Syncs a simulated Bluetooth tool's records into the database through the record page's sync
 * button. The tool's RecordsSent counter shows that a sync reads only counts that are missing from
 * storage. OpenRecords reuses BluetoothTests.Open and then opens the record page. Sync waits for
 * the completion text and a loaded pager, and Stored returns the stored AllCount values in
 * ascending order.
 */
using System.Linq;
using System.Threading.Tasks;
using iPress.Models;
using iPress.Views;
using Plugin.BLE.Simulation;
using Syncfusion.SfDataGrid.XForms.DataPager;
using Xamarin.Forms;
using Xunit;

namespace iPress.Tests
{
    public class SyncTests
    {
        static async Task<ForceRecordPage> OpenRecords(SimulatedTool tool)
        {
            var (activity, vm) = await BluetoothTests.Open(tool);
            // The index-1 action on the tool page opens ForceRecordPage.
            activity.CurrentPage.Click(1);
            await AppHost.Until(() => activity.CurrentPage is ForceRecordPage);
            return activity.Shown<ForceRecordPage>();
        }

        static async Task Sync(ForceRecordPage page)
        {
            var button = page.FindByName<Button>("syncButton");
            button.Click();
            // The wait needs both the completion text and a loaded pager, so assertions see the
            // synced rows.
            await AppHost.Until(() => button.Text == "Synchronization complete" && page.FindByName<SfDataPager>("dataPager").PagedSource != null);
        }

        static async Task<int[]> Stored(SimulatedTool tool)
        {
            var db = await AppHost.Database();
            var info = await db.Table<ToolInfo>().FirstAsync(t => t.Sn == tool.Sn);
            // Sorting lets the results be compared with Enumerable.Range whatever the storage
            // order.
            return (await db.Table<ToolForceRecord>().Where(r => r.ToolInfoId == info.Id).ToListAsync()).Select(r => r.AllCount).OrderBy(c => c).ToArray();
        }

        [Fact]
        public async Task SyncStoresTheToolsRecordsAndASecondSyncReadsNone()
        {
            var tool = AppHost.AddTool(allCount: 145);
            // Lowers the force of the record with AllCount 10, which must later show as a warning.
            tool.Records[9].Force = 600;
            var page = await OpenRecords(tool);

            await Sync(page);

            Assert.Equal(Enumerable.Range(1, 145), await Stored(tool));
            Assert.Equal(145, tool.RecordsSent);
            var pager = page.FindByName<SfDataPager>("dataPager");
            // 145 records, newest first, fill page 0 with 145..46 and leave 45..1 for page 1.
            Assert.Equal(2, pager.PageCount);
            var firstPage = pager.PagedSource.Cast<ViewModels.ForceRecordViewModel>().ToList();
            Assert.Equal(145, firstPage[0].AllCount);
            Assert.Equal(100, firstPage.Count);
            Assert.True(pager.MoveToPage(1));
            var warning = pager.PagedSource.Cast<ViewModels.ForceRecordViewModel>().Single(r => r.AllCount == 10);
            Assert.True(warning.IsWarning);

            // A second sync finds nothing missing, so RecordsSent stays at 145.
            await Sync(page);
            Assert.Equal(145, tool.RecordsSent);
        }

        [Fact]
        public async Task SyncReadsOnlyTheGaps()
        {
            var tool = AppHost.AddTool(allCount: 60);
            var page = await OpenRecords(tool);
            await Sync(page);
            var db = await AppHost.Database();
            // Removes counts 5..9 and 56..60, five records each, so the next sync must read
            // exactly those ten: 60 + 5 + 5 sent in total.
            await db.ExecuteAsync("DELETE FROM ToolForceRecord WHERE ToolInfoId = (SELECT Id FROM ToolInfo WHERE Sn = ?) AND (AllCount BETWEEN 5 AND 9 OR AllCount > 55)", tool.Sn);

            await Sync(page);

            Assert.Equal(Enumerable.Range(1, 60), await Stored(tool));
            Assert.Equal(60 + 5 + 5, tool.RecordsSent);
        }

        [Fact]
        public async Task SyncAfterMoreCrimpsKeepsWhatWasStored()
        {
            var tool = AppHost.AddTool(allCount: 45);
            var page = await OpenRecords(tool);
            await Sync(page);
            // Two more crimps raise AllCount to 47. The detail page must show the refreshed count
            // before the records are opened again.
            tool.Crimp(700);
            tool.Crimp(710);
            await page.Navigation.PopAsync();
            var detail = (ToolDetailPage)Shell.Current.CurrentPage;
            var vm = (ViewModels.ToolViewModel)detail.BindingContext;
            await AppHost.Until(() => vm.Tool.AllCount == 47 && !vm.IsBusy);

            detail.Click(1);
            await AppHost.Until(() => Shell.Current.CurrentPage is ForceRecordPage);
            await Sync((ForceRecordPage)Shell.Current.CurrentPage);

            Assert.Equal(Enumerable.Range(1, 47), await Stored(tool));
            // 45 + 2 = 47 records sent in all, so only the two new records were read.
            Assert.Equal(47, tool.RecordsSent);
        }
    }
}
