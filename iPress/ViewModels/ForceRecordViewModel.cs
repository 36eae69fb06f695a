/*
 * Wraps one stored force record of a tool for display, formatting its readings in the unit chosen
 * in settings and flagging readings outside the acceptable band. The band is computed once in the
 * constructor from the record's rated pressure, and IsWarning then drives both display colours.
 */
using iPress.Models;
using iPress.Services;
using System;
using Xamarin.Forms;

namespace iPress.ViewModels
{
    public class ForceRecordViewModel : BaseViewModel
    {
        ToolInfo tool;
        ToolForceRecord rec;
        int minPresure;
        int maxPresure;
        public ForceRecordViewModel(ToolInfo tool, ToolForceRecord rec)
        {
            this.tool = tool;
            this.rec = rec;

            // Bounds are 90% and 115% of the rated pressure, truncated by integer division after
            // the cast: a rating of 300 gives 270 and 345.
            minPresure = (int)rec.RatedPresure * 9 / 10;
            maxPresure = (int)rec.RatedPresure * 115 / 100;
        }
        public int AllCount
        {
            get { return rec.AllCount; }
        }
        public int SubCount
        {
            get { return rec.SubCount; }
        }
        public string ForceString
        {
            get
            {
                if (rec.IsTop)
                {
                    if (Settings.Instance.PresureUnit == "Bar")
                        return $"{(int)rec.Force} Bar";
                    // Stored values are in bar, and one bar is 0.1 MPa, so 253 becomes "25.3 MPa".
                    // A leading asterisk marks records whose IsTop is false.
                    return $"{rec.Force * 0.1:0.#} MPa";
                }
                else
                {
                    if (Settings.Instance.PresureUnit == "Bar")
                        return $"*{(int)rec.Force} Bar";
                    return $"*{rec.Force * 0.1:0.#} MPa";
                }
            }
        }

        public string ExpectForceString
        {
            get
            {
                if (Settings.Instance.PresureUnit == "Bar")
                    return $"{(int)rec.ExpectForce} Bar";
                return $"{rec.ExpectForce * 0.1:0.#} MPa";
            }
        }

        public string PresureRangeString
        {
            get
            {
                if (Settings.Instance.PresureUnit == "Bar")
                    return $"{minPresure}-{maxPresure} Bar";
                return $"{minPresure * 0.1:0.#}-{maxPresure * 0.1:0.#} MPa";
            }
        }

        /// <summary>
        /// Record times are kept in UTC and shown in local time.
        /// </summary>
        public DateTime Time { get => TimeZoneInfo.ConvertTimeFromUtc(rec.Time, TimeZoneInfo.Local); }

        public bool IsWarning
        {
            get
            {
                // With a rated pressure the band is inclusive: for 270-345, a force of 350 warns
                // but 345 does not. Otherwise only a force below the expected force warns.
                if (tool.UseRatedPresure)
                {
                    if (rec.Force < minPresure || rec.Force > maxPresure)
                        return true;
                    return false;
                }
                else
                {
                    return rec.Force < rec.ExpectForce;
                }
            }
        }
        public Color BackgroundColor
        {
            get
            {
                if (IsWarning)
                    return Color.Orange;
                return Color.Transparent;
            }
        }
        public Color ForegroundColor
        {
            get
            {
                if (IsWarning)
                    return Color.Red;
                return Color.Green;
            }
        }
    }
}
