/*
 * Generates the report PDF for a stored tool of 250 records from the offline record page. Its text
 * is extracted with the external pdftotext command, and the tests check page count, title,
 * per-page headers, page numbers and one row per record, in English, Korean and Chinese. Export
 * must share a file whose bytes equal those shown in the viewer. Report reuses OfflineRecordTests
 * to store the tool and open its records.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using iPress.Services;
using iPress.ViewModels;
using iPress.Views;
using PdfSharp.Pdf.IO;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace iPress.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// Returns the viewer page and the PDF bytes, read from the viewer's input stream, which is
        /// cast to a MemoryStream.
        /// </summary>
        static async Task<(PdfViewerPage, byte[])> Report()
        {
            var info = await OfflineRecordTests.StoreTool();
            var (activity, page) = await OfflineRecordTests.OpenRecords(info);
            page.Click(0);
            await AppHost.Until(() => activity.CurrentPage is PdfViewerPage);
            var viewer = activity.Shown<PdfViewerPage>();
            return (viewer, ((MemoryStream)viewer.FindByName<SfPdfViewer>("pdfViewer").InputFileStream).ToArray());
        }

        static string Text(byte[] pdf)
        {
            // pdftotext reads from a file path, so the bytes go to a temp file first. -layout
            // keeps each table row on one line for the regexes, and "-" sends the text to standard
            // output.
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, pdf);
            var run = Process.Start(new ProcessStartInfo("pdftotext", $"-layout {file} -") { RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 });
            // Standard output is read to the end before WaitForExit, so the process cannot block
            // on a full pipe.
            var text = run.StandardOutput.ReadToEnd();
            run.WaitForExit();
            return text;
        }

        [Fact]
        public async Task ReportHasTheToolAndAllRecordsOverPagesWithHeaderAndPageNumbers()
        {
            var (viewer, pdf) = await Report();

            int pages = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).PageCount;
            var text = Text(pdf);
            Assert.InRange(pages, 5, 6);
            Assert.Contains("Crimping Report/Stored(", text);
            Assert.Contains("ZP-300", text);
            Assert.Contains("700 Bar", text);
            // The table header repeats once on every page.
            Assert.Equal(pages, Regex.Matches(text, "Subtotal +Working time +Force +Expected force").Count);
            // Each page carries "n / total" on its own line, in order from 1; the regex allows the
            // spaces around the slash to be missing.
            Assert.Equal(Enumerable.Range(1, pages).Select(n => $"{n} / {pages}"), Regex.Matches(text, @"(?m)^\s*(\d+) ?/ ?(\d+)\s*$").Select(m => $"{m.Groups[1]} / {m.Groups[2]}"));
            // Each of the 250 records yields one row with two "N Bar" values.
            Assert.Equal(250, Regex.Matches(text, @"\d+ Bar +\d+ Bar").Count);
        }

        /// <summary>
        /// Each case gives the language, a font name that must appear in the raw PDF bytes, the
        /// localized title, and a regex for that culture's time format.
        /// </summary>
        [Theory]
        [InlineData("한국어", "NanumGothic", "압착 보고서", @"\d+\. \d+\. \d+\. 오[전후] \d+:\d\d:\d\d")]
        [InlineData("简体中文", "SungtiL", "压接报告", @"\d+/\d+/\d+ \d+:\d\d:\d\d")]
        public async Task KoreanAndChineseReportsDrawTheirOwnTextAndTheLatin(string language, string font, string title, string time)
        {
            // Setting Language switches the UI culture, and CurrentCulture is then copied from it;
            // the finally block restores both for later tests.
            new SetupViewModel().Language = language;
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture;
            try
            {
                var (viewer, pdf) = await Report();

                int pages = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).PageCount;
                var text = Text(pdf);
                Assert.Contains(font, Encoding.ASCII.GetString(pdf));
                Assert.Matches(title + "/Stored\\([0-9a-f]{8}\\)", text);
                Assert.Equal(Enumerable.Range(1, pages).Select(n => $"{n} / {pages}"), Regex.Matches(text, @"(?m)^\s*(\d+) ?/ ?(\d+)\s*$").Select(m => $"{m.Groups[1]} / {m.Groups[2]}"));
                // The report shows its time range as two times joined by " - ".
                Assert.Matches(time + " - " + time, text);
                Assert.Equal(250, Regex.Matches(text, time + @" +\d+ Bar +\d+ Bar").Count);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                new SetupViewModel().Language = "English";
            }
        }

        [Fact]
        public async Task ExportWritesTheReportAndSharesIt()
        {
            var (viewer, pdf) = await Report();

            // The viewer's index-0 action exports the report.
            viewer.Click(0);

            var file = Constants.GetPdfPath("review.pdf");
            // Export is done when the file path is the last one recorded by Share.
            await AppHost.Until(() => Share.Shared.LastOrDefault() == file);
            Assert.Equal(pdf, File.ReadAllBytes(file));
        }
    }
}
