using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iPress.ViewModels;
using iPress.Resx;
using iPress.Models;
using Syncfusion.SfDataGrid.XForms;
using iPress.Services;

namespace iPress.Views
{
	/// <summary>
	/// 将本页作为 XAML 文件的说明文件 https://go.microsoft.com/fwlink/?LinkId=2086916 下的 XAML 项文件。
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForceRecordPage : ContentPage
    {
        /// <summary>
        /// The tool view model is also the page's binding context, and its IsBusy flag keeps a sync
        /// from starting while something else is using the tool.
        /// </summary>
        readonly ToolViewModel _toolVM = null;
        readonly ToolInfoViewModel _infoVM = null; 
        readonly ILogger _log = null;
        /// <summary>
        /// Serves as both the "sync running" state and the cancel signal; clearing it stops the
        /// read loops after their current batch.
        /// </summary>
        bool _isReadingRecord = false;
        /// <summary>
        /// Ensures the first data load happens on the first appearance only, so returning from
        /// another page does not reload.
        /// </summary>
        bool _inited = false;

        /// <summary>
        /// The largest number of records asked from the tool in one QForce2Async call.
        /// </summary>
        const int MaxRecordCount = 20;

        public ForceRecordPage(ToolViewModel vm)
        {
            InitializeComponent();
            _log = DependencyService.Get<ILogger>();
            BindingContext = _toolVM = vm;
            _infoVM = new ToolInfoViewModel(vm.Tool.ToolInfo);
        }

        /// <summary>
        /// Builds a fake tool so the page can be created without a view model; no logger is fetched
        /// here.
        /// </summary>
        public ForceRecordPage()
        {
            InitializeComponent();

            Tool t = Tool.CreateFake("Tool-test", "sn-test");
            BindingContext = _toolVM = new ToolViewModel(t);
            _infoVM = new ToolInfoViewModel(_toolVM.Tool.ToolInfo);
        }


        /// <summary>
        /// Reads counts start_count..end_count inclusive from the tool, walking backward in batches
        /// of at most MaxRecordCount. For 1..45: 26..45 (20), then 6..25 (20), then 1..5 (5), after
        /// which end_count is 0 and the loop ends.
        /// </summary>
        async Task<List<ForceRecordViewModel>> ReadRecordFromToolAsync(int start_count, int end_count)
        {
            Tool t = _toolVM.Tool;
            var lst = new List<ForceRecordViewModel>();
            while (_isReadingRecord && start_count <= end_count)
            {
                int read_count = (end_count - start_count) >= (MaxRecordCount - 1) ? MaxRecordCount : (end_count - start_count) + 1;
                end_count = end_count - read_count;
                List<ToolForceRecord> records = await t.QForce2Async(end_count + 1,read_count);
                // Inserting each batch at the front keeps earlier counts ahead of later ones; the
                // final Reverse flips the whole list.
                lst.InsertRange(0, records.Select(x => new ForceRecordViewModel(t.ToolInfo, x)));
                if (records.Any())
                {
                    DateTime LastTime = TimeZoneInfo.ConvertTimeFromUtc(records.FirstOrDefault().Time, TimeZoneInfo.Local);
                    // Progress is the number of counts already covered out of the tool's total,
                    // with the batch's first record time shown in local time.
                    syncButton.Text = string.Format("{0}...[{1}] {2}/{3}", AppResources.Synchronizing, LastTime, t.AllCount - end_count, t.AllCount);
                }
            }
            lst.Reverse();
            return lst;
        }
       
        /// <summary>
        /// Clicking while a sync runs cancels it instead of starting another.
        /// </summary>
        async void SyncButton_Clicked(object sender, EventArgs e)
        {
            Tool t = _toolVM.Tool;
            try
            {
                if (_isReadingRecord)
                {
                    _isReadingRecord = false;
                    return;
                }
                if (_toolVM.IsBusy)
                {
                    return;
                }

                syncButton.Text = AppResources.StartSynchronization;
                ZendelorDatabase db = await ZendelorDatabase.Instance;
                _toolVM.IsBusy = true;
                _isReadingRecord = true;
       
                int last_count = t.AllCount;
                // Walks the local database backward from the tool's total count and fetches from
                // the tool only the counts missing between stored records. With last_count 100 and
                // a stored record of count 90, counts 91..100 are read, then last_count becomes
                // 89.
                while (last_count > 0 && _isReadingRecord)
                {
                    var data = await db.GetLastForceRecordsAsync(t.ToolInfo.Id, last_count,1000);
                    if (data.Any())
                    {
                        foreach (var r in data)
                        {
                            if (!_isReadingRecord) break;

                            if (last_count > r.AllCount)
                            {
                                await ReadRecordFromToolAsync(r.AllCount + 1, last_count);
                            }
                            last_count = r.AllCount - 1;
                        }
                    }
                    else
                    {
                        // No stored records remain below last_count, so everything from count 1 up
                        // to it comes from the tool and the walk ends.
                        await ReadRecordFromToolAsync(1, last_count);
                        break;
                    }
                }
                // The flag is still set only if no click or page exit cancelled the sync.
                if (_isReadingRecord)
                    syncButton.Text = AppResources.SynchronizationComplete;
                else
                    syncButton.Text = AppResources.SynchronizationCanceled;
            }
            catch (Exception ex)
            {
                await PageHelper.AlartAsync(this, ex.Message);
                syncButton.Text = AppResources.SynchronizationException;
            }
            finally
            {
                // Reset even after an exception so the next click starts a new sync rather than
                // cancelling.
                _isReadingRecord = false;
                _toolVM.IsBusy = false;
            }
            // Runs after success, cancel or error so the grid shows whatever was synced.
            await LoadDataAsync();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Recomputed on each appearance because the search page may have changed UseSubCount.
            colAllCount.IsHidden = _infoVM.SearchParameter.UseSubCount;
            colExpectForce.IsHidden = _toolVM.Tool.UseRatedPresure;
            colPresureRange.IsHidden = !_toolVM.Tool.UseRatedPresure;
            if (!_inited)
            {
                _inited = true;
                await LoadDataAsync();
            }
        }
       

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Leaving the page stops a running sync at its next batch.
            _isReadingRecord = false;
        }

        /// <summary>
        /// Guards against a second export starting while the PDF is generated or the viewer is
        /// pushed.
        /// </summary>
        bool isbusy = false;
        async void Export_Clicked(object sender, EventArgs e)
        {
            if (isbusy)
            {
                return; 
            }
            isbusy = true;
            try
            {
                System.IO.MemoryStream stream = RecordPdfGenerator.Generate(_infoVM);
                await Navigation.PushAsync(new PdfViewerPage(stream));
            }
            catch (Exception ex)
            {
                _log.Error("生成pdf文件失败:" + ex.Message, ex);
            }
            finally
            {
                isbusy = false;
            }
        }

        async void Search_Clicked(object sender, EventArgs e)
        {
            SearchPage page = new SearchPage(_infoVM.SearchParameter);
            // After the search page finishes, the grid reloads with the changed search parameters.
            page.SearchCompleted += Page_SearchCompleted;
            await Navigation.PushAsync(page);
        }

        async void Page_SearchCompleted(object sender, EventArgs e)
        {
           await LoadDataAsync();
        }

        async Task LoadDataAsync()
        {
            var search = _infoVM.SearchParameter;
            // A start count of zero or less is treated as 1.
            int startCount = search.StartCount <= 0 ? 1 : search.StartCount;
            int endCount = search.EndCount;
            if (search.UseSubCount)
            {
                // Sub counts are turned into absolute counts. With AllCount 500 and SubCount 120
                // the offset is 380, so a sub range 1..10 becomes 381..390.
                int offset = _infoVM.Tool.AllCount - _infoVM.Tool.SubCount;
                startCount += offset;
                endCount += offset;
            }
            await _infoVM.LoadDataAsync(startCount,endCount,search.StartDateTime,search.EndDateTime);
            RebindDataToDataGrid();
        }


        private void RebindDataToDataGrid()
        {
            // The source is cleared before the page size and new records are set, so the pager
            // takes the collection afresh.
            dataPager.Source = null;
            dataPager.PageSize = 100;
            dataPager.Source = _infoVM.Records;
            // A last page that is not full counts too. For example, 250 records give a page count
            // of 3.
            int page_count = (_infoVM.Records.Count + 99) / 100;
            dataPager.PageCount = page_count > 0 ? page_count : 0;
        }
    }
}
