/*
 * Holds the count and date-time bounds of a force-record search; each bound combines a date with a
 * time of day.
 */
using System;

namespace iPress.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        public int StartCount { get; set; }
        public int EndCount { get; set; } = 100000;
        public DateTime StartDate { get; set; }= new DateTime(2022, 1, 1);
        /// <summary>
        /// The end defaults to tomorrow plus the current time of day, so records up to now fall
        /// inside the range.
        /// </summary>
        public DateTime EndDate { get; set; } = DateTime.Today.AddDays(1);
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; } = DateTime.Now.TimeOfDay;
        public DateTime StartDateTime
        {
            get { return StartDate.Add(StartTime); }
        }
        public DateTime EndDateTime
        {
            get { return EndDate.Add(EndTime); }
        }
        public bool UseSubCount { get; set; } = true;
    }
}
