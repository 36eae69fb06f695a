/*
 * Stores a tool with 250 force records in the local database, opens it from the offline record
 * list, and checks the paged grid, the search filter and deletion. StoreTool and OpenRecords are
 * also used by ReportTests. OpenRecords must follow StoreTool, because it waits for the stored
 * serial to appear in the list and then selects that tool. Shown reads whatever rows the
 * SfDataPager currently shows, so it reflects each new page or search result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using iPress.Models;
using iPress.ViewModels;
using iPress.Views;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfDataGrid.XForms.DataPager;
using Xamarin.Forms;
using Xunit;

namespace iPress.Tests
{
    public class OfflineRecordTests
    {
        /// <summary>
        /// A stored tool with AllCount 250 and the given SubCount, and its 250 records an hour
        /// apart.
        /// </summary>
        internal static async Task<ToolInfo> StoreTool(int subCount = 250, bool useRatedPresure = false)
        {
            var db = await AppHost.Database();
            // Tests find tools by Sn, so eight hex characters from a fresh Guid keep each stored
            // tool apart in the shared list.
            var sn = Guid.NewGuid().ToString("N").Substring(0, 8);
            var info = new ToolInfo { ToolId = Guid.NewGuid(), Name = "Stored", Sn = sn, Model = "ZP-300", ExpectForce = 700, RatedPresure = 700, PCBCount = 250, AllCount = 250, SubCount = subCount, UseRatedPresure = useRatedPresure };
            await db.InsertAsync(info);
            // Records are spaced one hour apart from 250 hours ago, so record i is timed start + i
            // hours and the newest is close to the present.
            var start = DateTime.UtcNow.AddHours(-250);
            // SubCount restarts after record 250 - subCount. With subCount 50, records 1..200 keep
            // SubCount = AllCount and record 210 gets 210 - 200 = 10. With the default of 250,
            // every record keeps SubCount = i. Every 50th record gets force 650 instead of 720.
            await db.InsertAllAsync(Enumerable.Range(1, 250).Select(i => new ToolForceRecord
            {
                ToolInfoId = info.Id,
                AllCount = i,
                SubCount = i > 250 - subCount ? i - (250 - subCount) : i,
                Force = i % 50 == 0 ? 650 : 720,
                ExpectForce = 700,
                RatedPresure = 700,
                Time = start.AddHours(i),
                IsTop = true
            }));
            return info;
        }

        internal static async Task<(Droid.MainActivity, OffLineForceRecordPage)> OpenRecords(ToolInfo info)
        {
            var activity = AppHost.Start();
            await Shell.Current.GoToAsync("//OffLineForceRecordListPage");
            // The list page's binding context is the ToolInfoListViewModel whose Items and
            // SelectedTool drive navigation.
            var list = (ToolInfoListViewModel)activity.CurrentPage.BindingContext;
            await AppHost.Until(() => !list.IsBusy && list.Items.Any(i => i.Sn == info.Sn));
            list.SelectedTool = list.Items.Single(i => i.Sn == info.Sn);
            // The record page counts as ready only once its pager has a PagedSource, meaning the
            // records are loaded.
            await AppHost.Until(() => activity.CurrentPage is OffLineForceRecordPage page && page.FindByName<SfDataPager>("dataPager").PagedSource != null);
            return (activity, activity.Shown<OffLineForceRecordPage>());
        }

        static List<ForceRecordViewModel> Shown(Page page) => page.FindByName<SfDataPager>("dataPager").PagedSource.Cast<ForceRecordViewModel>().ToList();

        [Fact]
        public async Task StoredRecordsShowNewestFirstAHundredAPage()
        {
            var info = await StoreTool();
            var (activity, page) = await OpenRecords(info);

            var pager = page.FindByName<SfDataPager>("dataPager");
            Assert.Equal(3, pager.PageCount);
            // Rows come newest first, 100 to a page: 250 records give 3 pages, with page 0 showing
            // 250..151 and page 2 showing 50..1. Pages are zero-based, so MoveToPage(3) fails.
            Assert.Equal(Enumerable.Range(151, 100).Reverse(), Shown(page).Select(r => r.AllCount));
            Assert.True(pager.MoveToPage(2));
            Assert.Equal(Enumerable.Range(1, 50).Reverse(), Shown(page).Select(r => r.AllCount));
            Assert.False(pager.MoveToPage(3));
            // Record 50 has force 650 against an expected 700, and it is flagged as a warning.
            Assert.True(Shown(page).Single(r => r.AllCount == 50).IsWarning);
            // For a tool with UseRatedPresure false, the grid hides the AllCount and
            // pressure-range columns and shows expected force.
            Assert.True(page.FindByName<GridTextColumn>("colAllCount").IsHidden);
            Assert.True(page.FindByName<GridTextColumn>("colPresureRange").IsHidden);
            Assert.False(page.FindByName<GridTextColumn>("colExpectForce").IsHidden);
        }

        [Fact]
        public async Task SearchBySubtotalShiftsTheCountsAndFiltersByTime()
        {
            var info = await StoreTool(subCount: 50);
            var (activity, page) = await OpenRecords(info);
            // The index-1 action on the record page opens the search page, as the following wait
            // requires.
            page.Click(1);
            await AppHost.Until(() => activity.CurrentPage is SearchPage);
            var search = (SearchViewModel)activity.CurrentPage.BindingContext;
            // A count range of 0..10 on the subtotal: SubCount restarts at record 201 here, so the
            // ten matches are AllCount 210..201, shown newest first, with SubCount 10..1.
            search.StartCount = 0;
            search.EndCount = 10;

            ((StackLayout)((ContentPage)activity.CurrentPage).Content).Children.OfType<Button>().Single().Click();
            await AppHost.Until(() => activity.CurrentPage is OffLineForceRecordPage && Shown(page).Count == 10);

            Assert.Equal(Enumerable.Range(201, 10).Reverse(), Shown(page).Select(r => r.AllCount));
            Assert.Equal(Enumerable.Range(1, 10).Reverse(), Shown(page).Select(r => r.SubCount));

            // The second search counts on AllCount over 1..250, so only the time window limits it:
            // midnight of the day before the newest shown record to midnight of the day after.
            search.UseSubCount = false;
            search.StartCount = 1;
            search.EndCount = 250;
            var last = Shown(page).First().Time;
            search.StartDate = last.Date.AddDays(-1);
            search.StartTime = TimeSpan.Zero;
            search.EndDate = last.Date.AddDays(1);
            search.EndTime = TimeSpan.Zero;
            // The expected count uses the same bounds against the database, turning stored UTC
            // times to local time before comparing with StartDateTime and EndDateTime.
            var expected = (await (await AppHost.Database()).Table<ToolForceRecord>().Where(r => r.ToolInfoId == info.Id).ToListAsync())
                .Count(r => r.Time.ToLocalTime() >= search.StartDateTime && r.Time.ToLocalTime() <= search.EndDateTime);
            page.Click(1);
            await AppHost.Until(() => activity.CurrentPage is SearchPage);
            ((StackLayout)((ContentPage)activity.CurrentPage).Content).Children.OfType<Button>().Single().Click();
            // The page count is a ceiling division. For example, 60 matches give (60 + 99) / 100 =
            // 1 page of 60 rows, while 150 give 2 pages with 100 on the first.
            await AppHost.Until(() => activity.CurrentPage is OffLineForceRecordPage && page.FindByName<SfDataPager>("dataPager").PageCount == (expected + 99) / 100 && Shown(page).Count == Math.Min(100, expected));
            // The window is two days wide while the records span 250 hours, so fewer than 250 must
            // match; this shows the time limits took effect.
            Assert.True(expected < 250);
        }

        [Fact]
        public async Task DeletingAToolRemovesItsRecords()
        {
            var info = await StoreTool();
            var activity = AppHost.Start();
            await Shell.Current.GoToAsync("//OffLineForceRecordListPage");
            var list = (ToolInfoListViewModel)activity.CurrentPage.BindingContext;
            await AppHost.Until(() => !list.IsBusy && list.Items.Any(i => i.Sn == info.Sn));

            // DeleteCommand takes the list item itself as its parameter.
            list.DeleteCommand.Execute(list.Items.Single(i => i.Sn == info.Sn));

            var db = await AppHost.Database();
            // The database is polled until the tool row is gone; .Result blocks inside the
            // predicate because Until takes a synchronous condition.
            await AppHost.Until(() => db.Table<ToolInfo>().Where(t => t.Id == info.Id).CountAsync().Result == 0);
            // Deleting the tool must also delete every record that points at it.
            Assert.Equal(0, await db.Table<ToolForceRecord>().Where(r => r.ToolInfoId == info.Id).CountAsync());
            Assert.DoesNotContain(list.Items, i => i.Sn == info.Sn);
        }
    }
}
