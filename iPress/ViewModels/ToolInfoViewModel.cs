/*
 * Wraps one stored tool for display and loads its force records from the local database for a
 * search. SearchParameter keeps the search bounds per tool. LoadDataAsync wraps the query with the
 * busy flag and error logging, and the loaded records end up in Records.
 */
using iPress.Models;
using iPress.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace iPress.ViewModels
{
    public class ToolInfoViewModel : BaseViewModel
    {
        public ToolInfo Tool { get; }
        public SearchViewModel SearchParameter { get; } = new SearchViewModel();

        public ToolInfoViewModel(ToolInfo tool)
        {
            Tool = tool;
        }

        public string Model { get => Tool.Model; }
        public string Name { get => Tool.Name; }
        public string Sn { get => Tool.Sn; }
        public string DisplayName { get => Tool.Name + "(" + Tool.Sn + ")"; }

        public string ExpectForceString
        {
            get
            {
                if (Settings.Instance.PresureUnit == "Bar")
                    return $"{(int)Tool.ExpectForce} Bar";
                return $"{Tool.ExpectForce * 0.1:0.#} MPa";
            }
        }
        public string RatedPresureString
        {
            get
            {
                // Rated pressure prints as stored in Bar, while the expected force is truncated to
                // an integer.
                if (Settings.Instance.PresureUnit == "Bar")
                    return $"{Tool.RatedPresure} Bar";
                return $"{Tool.RatedPresure * 0.1:0.#} MPa";
            }
        }

        /// <summary>
        /// A plain list raises no change events, so it should be read after the load has been
        /// awaited.
        /// </summary>
        public List<ForceRecordViewModel> Records { get; } = new List<ForceRecordViewModel>();

        public async Task GetForceRecordsFromLocalDBAsync(int startCount, int endCount, DateTime startTime, DateTime endTime)
        {
            Records.Clear();
            // Search bounds come in local time and are converted to UTC, matching how record times
            // are stored.
            startTime = TimeZoneInfo.ConvertTimeToUtc(startTime);
            endTime = TimeZoneInfo.ConvertTimeToUtc(endTime);

            var items = await (await ZendelorDatabase.Instance).SearchForceRecordsAsync(Tool.Id, startCount, endCount, startTime, endTime);
            if (items.Count > 0)
            {
                // Only the first result is checked: if its AllCount exceeds the tool's, say 520
                // against 500, every stored record of the tool is deleted and Records stays empty.
                if (items[0].AllCount > Tool.AllCount)
                    await (await ZendelorDatabase.Instance).DeleteForceRecordsByToolIdAsync(Tool.Id);
                else
                    Records.AddRange(items.Select(x => new ForceRecordViewModel(Tool, x)));
            }
        }

        public async Task LoadDataAsync(int startCount, int endCount, DateTime startTime, DateTime endTime)
        {
            IsBusy = true;
            try
            {
                await GetForceRecordsFromLocalDBAsync(startCount, endCount, startTime, endTime);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
