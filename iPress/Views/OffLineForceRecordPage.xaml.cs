/*
 * Shows a tool's stored force records in a paged grid and lets the user change the search, export
 * the records to a PDF or add generated test records. The view model passed to the constructor
 * holds the search parameters, the tool and the loaded records. Loading turns the search range
 * into counts, has the view model fetch the records, then rebinds the pager. Data loads on the
 * first appearance and again each time the search page raises SearchCompleted, while column
 * visibility is reset on every appearance.
 */
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iPress.ViewModels;
using iPress.Models;
using iPress.Services;
using iPress.Resx;
using System.Collections.Generic;
using SQLite;

namespace iPress.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffLineForceRecordPage : ContentPage
    {
        #region property
        /// <summary>
        /// Set on the first appearance so that coming back from the search or PDF page does not
        /// load the data again.
        /// </summary>
        bool _inited = false;
        ToolInfoViewModel _viewModel; //受试工具查看
        ILogger _log;
        #endregion

        #region constructor
        public OffLineForceRecordPage(ToolInfoViewModel vm)
        {
            InitializeComponent();
            BindingContext = _viewModel = vm; //更新绑定，用于查询数据;没有刷新机制    
            _log = DependencyService.Get<ILogger>();
        }
        #endregion
        #region command
        /// <summary>
        /// Ignores further export taps while a PDF is being built, and is cleared in finally even
        /// when building fails.
        /// </summary>
        bool isbusy = false;
        #endregion

        #region methods
        private void RebindDataToDataGrid()
        {
            this.dataPager.Source = null;
            this.dataPager.PageSize = 100;
            this.dataPager.Source = _viewModel.Records;
            // A last page that is not full counts too, e.g. 250 records give 3.
            int pageCount = (_viewModel.Records.Count + 99) / 100;
            this.dataPager.PageCount = pageCount > 0 ? pageCount : 0;
        }
        #endregion override

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            colAllCount.IsHidden = _viewModel.SearchParameter.UseSubCount; //只有使用分计数时此项才隐藏
            colExpectForce.IsHidden = _viewModel.Tool.UseRatedPresure; //只有使用压力段应时隐藏期望力

            colPresureRange.IsHidden = !_viewModel.Tool.UseRatedPresure; //只有使用压力段应时才显示压力范围

            if (!_inited)
            {
                _inited = true;
                await LoadDataAsync();
            }
        }
        private async Task LoadDataAsync()
        {
            var search = _viewModel.SearchParameter;
            // A start count of zero or below is raised to 1.
            int from = search.StartCount <= 0 ? 1 : search.StartCount;
            int to = search.EndCount;
            if (search.UseSubCount) //使用分计数时，起始计数、结束计数要变化
            {
                // The search counts are sub counts, so they are shifted onto the all-count scale;
                // for example, AllCount 5000 and SubCount 1200 turn a search of 1 to 100 into 3801
                // to 3900.
                int diff = _viewModel.Tool.AllCount - _viewModel.Tool.SubCount;
                from += diff;
                to += diff;
            }
            await _viewModel.LoadDataAsync(from, to, search.StartDateTime, search.EndDateTime);
            RebindDataToDataGrid();
        }

        private async void Export_Clicked(object sender, EventArgs e)
        {

            if (isbusy) return;
            isbusy = true;
            try
            {
                var stream = RecordPdfGenerator.Generate(_viewModel);
                await Navigation.PushAsync(new PdfViewerPage(stream));
            }
            catch (Exception ex)
            {
                _log.Error($"生成pdf文件失败:" + ex.Message, ex);
            }
            finally
            {
                isbusy = false;
            }
        }

        private async void Search_Clicked(object sender, EventArgs e)
        {
            var page = new SearchPage(_viewModel.SearchParameter);
            // Each search opens a new page, and the handler reloads the records when that search
            // finishes.
            page.SearchCompleted += Page_SearchCompleted;
            await Navigation.PushAsync(page);
        }
        private async void Page_SearchCompleted(object sender, EventArgs e)
        {
            await LoadDataAsync();
        }

        private async void GenerateTest_Clicked(object sender, EventArgs e)
        {
            if (this.IsBusy) return;
            this.IsBusy = true;
            try
            {
                int tid = _viewModel.Tool.Id;
                var conn = (await ZendelorDatabase.Instance).DB;
                // Ascending order with FirstOrDefault picks the record with the lowest count, so
                // new records carry on below it.
                var last = await conn.Table<ToolForceRecord>()
                     .Where(t => t.ToolInfoId == tid)
                     .OrderBy(x => x.AllCount).FirstOrDefaultAsync();
                // With no stored records, counting starts from the tool's current counts and the
                // current UTC time, otherwise one count below and an hour before the lowest
                // record.
                int allCount = last == null ? _viewModel.Tool.AllCount : last.AllCount - 1;
                int subCount = last == null ? _viewModel.Tool.SubCount : last.SubCount - 1;
                DateTime time = last == null ? TimeZoneInfo.ConvertTimeToUtc(System.DateTime.Now) : last.Time.AddHours(-1);
                List<ToolForceRecord> records = new List<ToolForceRecord>();
                Random random = new Random();
                float expect = (float)_viewModel.Tool.ExpectForce;
                // Makes at most 1234 records, counting down and going 73 seconds back in time for
                // each one, and stops once AllCount reaches zero; Force differs from the expected
                // force by -50 to 49.
                for (int i=0;i<1234;i++)
                {
                    if (allCount <= 0) break;
                    if (subCount <= 0) subCount = allCount;
                    var record = new ToolForceRecord()
                    {
                        ToolInfoId = tid,
                        AllCount = allCount,
                        SubCount = subCount,
                        ExpectForce = expect,
                        Force = expect + random.Next(-50, 50),
                        Time = time,
                        IsTop = true
                    };
                    records.Add(record);
                    allCount--;
                    subCount--;
                    time=time.AddSeconds(-73);
                }
                // Inserts the whole batch in one transaction, then reloads so the grid shows the
                // new records.
                await conn.InsertAllAsync(records, true);
                await LoadDataAsync();
            }
            catch (Exception)
            {
            }
            finally
            {
                this.IsBusy = false;
            }
        }
    }
}
