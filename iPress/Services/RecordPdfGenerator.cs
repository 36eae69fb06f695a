/*
 * Builds a PDF report of a tool's force records and returns it as an in-memory stream. Generate
 * picks a font from the UI culture and sets a title header and a page-counter footer that repeat
 * on every page. It then calls DrawHeader for the summary block and CreateForceTable for the grid
 * data. The font chosen in Generate is passed to both helpers. Grid rows are taken to line up
 * one-to-one with toolinfo.Records, so warnings can be coloured by index.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using iPress.ViewModels;
using Syncfusion.Drawing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;

namespace iPress.Services
{
    public class RecordPdfGenerator
    {
        /// <summary>
        /// Builds one row per record, in Records order. The values passed to Rows.Add are
        /// positional, so each branch must list them in the same order as the columns added above.
        /// With UseSubCount set, both the Total column and AllCount in every row are left out. The
        /// last column is the pressure range when the tool uses rated pressure, and the expected
        /// force otherwise.
        /// </summary>
        private static DataTable CreateForceTable(ToolInfoViewModel toolinfo)
        {
            var table = new DataTable();

            if (!toolinfo.SearchParameter.UseSubCount)
            {
                table.Columns.Add(Resx.AppResources.Total, typeof(int));
            }
            table.Columns.Add(Resx.AppResources.Subtotal, typeof(int));
            table.Columns.Add(Resx.AppResources.WorkingTime, typeof(DateTime));
            table.Columns.Add(Resx.AppResources.Force, typeof(string));
            if (toolinfo.Tool.UseRatedPresure)
            {
                table.Columns.Add(Resx.AppResources.PresureRange, typeof(string));

                if (!toolinfo.SearchParameter.UseSubCount)
                    foreach (var row in toolinfo.Records)
                        table.Rows.Add(row.AllCount, row.SubCount, row.Time, row.ForceString, row.PresureRangeString);
                else
                    foreach (var row in toolinfo.Records)
                        table.Rows.Add(row.SubCount, row.Time, row.ForceString, row.PresureRangeString);
            }
            else
            {
                table.Columns.Add(Resx.AppResources.ExpectedForce, typeof(string));

                if (!toolinfo.SearchParameter.UseSubCount)
                    foreach (var row in toolinfo.Records)
                        table.Rows.Add(row.AllCount, row.SubCount, row.Time, row.ForceString, row.ExpectForceString);
                else
                    foreach (var row in toolinfo.Records)
                        table.Rows.Add(row.SubCount, row.Time, row.ForceString, row.ExpectForceString);
            }

            return table;
        }

        /// <summary>
        /// Draws the summary block on the first page only. The icon sits at 0,0 at 50 by 50. Labels
        /// sit in two columns at x 80 and x 256 on rows y 10, 22 and 34, and each value is drawn
        /// delta points right of its label.
        /// </summary>
        private static void DrawHeader(PdfPage page, PdfFont font, ToolInfoViewModel toolinfo)
        {
            PdfGraphics g = page.Graphics;
            PdfImage icon = new PdfBitmap(typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("iPress.Image.zendelor.png"));
            g.DrawImage(icon, new PointF(0, 0), new SizeF(50, 50));
            int delta = 50;
            // The Helvetica font gets a wider gap, 70 instead of 50, between each label and its
            // value.
            if (font is PdfStandardFont) delta = 70;
            g.DrawString(Resx.AppResources.Model, font, PdfBrushes.Black, new PointF(80, 10));
            g.DrawString(Resx.AppResources.SN, font, PdfBrushes.Black, new PointF(256, 10));
            g.DrawString(Resx.AppResources.TimeRange, font, PdfBrushes.Black, new PointF(256, 22));
            g.DrawString(Resx.AppResources.ReportTime, font, PdfBrushes.Black, new PointF(256, 34));
            // Values are in italic Helvetica, but Korean and Chinese dates and names need the
            // report's own font.
            PdfFont valueFont = font is PdfStandardFont ? new PdfStandardFont(PdfFontFamily.Helvetica, 8, PdfFontStyle.Italic) : font;
            // Ranges print the last record first, so records sorted highest count first, as the
            // queries in ZendelorDatabase return them, read from oldest to newest. With no records
            // both sides format as empty, leaving only the dash.
            var first = toolinfo.Records.FirstOrDefault();
            var last = toolinfo.Records.LastOrDefault();
            g.DrawString(toolinfo.Model ?? "", valueFont, PdfBrushes.Black, new PointF(80 + delta, 10));
            g.DrawString(toolinfo.Sn, valueFont, PdfBrushes.Black, new PointF(256 + delta, 10));
            g.DrawString(string.Format("{0} - {1}", last?.Time, first?.Time), valueFont, PdfBrushes.Black, new PointF(256 + delta, 22));
            if (toolinfo.Tool.UseRatedPresure)
            {
                g.DrawString(Resx.AppResources.RatedPressure, font, PdfBrushes.Black, new PointF(80, 34));
                g.DrawString(toolinfo.RatedPresureString, valueFont, PdfBrushes.Black, new PointF(80 + delta, 34));
            }
            else
            {
                g.DrawString(Resx.AppResources.ExpectedForce, font, PdfBrushes.Black, new PointF(80, 34));
                g.DrawString(toolinfo.ExpectForceString, valueFont, PdfBrushes.Black, new PointF(80 + delta, 34));
            }
            g.DrawString(string.Format("{0}", DateTime.Now), valueFont, PdfBrushes.Black, new PointF(256 + delta, 34));
            // The counter row at y 22 shows the subtotal range or the total range, matching which
            // count column CreateForceTable keeps.
            if (toolinfo.SearchParameter.UseSubCount)
            {
                g.DrawString(Resx.AppResources.Subtotal, font, PdfBrushes.Black, new PointF(80, 22));
                g.DrawString(string.Format("{0} - {1}", last?.SubCount, first?.SubCount), valueFont, PdfBrushes.Black, new PointF(80 + delta, 22));
            }
            else
            {
                g.DrawString(Resx.AppResources.Total, font, PdfBrushes.Black, new PointF(80, 22));
                g.DrawString(string.Format("{0} - {1}", last?.AllCount, first?.AllCount), valueFont, PdfBrushes.Black, new PointF(80 + delta, 22));
            }
        }

        /// <summary>
        /// The returned stream belongs to the caller, and the document is closed before the method
        /// returns.
        /// </summary>
        public static MemoryStream Generate(ToolInfoViewModel toolinfo)
        {
            PdfDocument doc = new PdfDocument();
            doc.PageSettings.Margins.Top = 20;
            doc.PageSettings.Margins.Bottom = 20;
            PdfPage page = doc.Pages.Add();
            PdfFont font;
            PdfStringFormat format = new PdfStringFormat();
            format.Alignment = PdfTextAlignment.Center;
            format.LineAlignment = PdfVerticalAlignment.Middle;
            var lang = CultureInfo.CurrentUICulture.Name;
            // Only culture names starting with "ko-" or "zh-" get the embedded TrueType font or
            // the built-in CJK font. Any other culture, including a bare "ko" with no region,
            // falls back to 8-point Helvetica.
            if (lang.StartsWith("ko-"))
            {
                font = new PdfTrueTypeFont(typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("iPress.Resources.NanumGothic-Regular.ttf"), 8);
            }
            else if (lang.StartsWith("zh-"))
            {
                font = new PdfCjkStandardFont(PdfCjkFontFamily.SinoTypeSongLightTaiwan, 8);
            }
            else
                font = new PdfStandardFont(PdfFontFamily.Helvetica, 8);
            // Create the header template
            float x = 0;
            float y = 0;
            var clientSize = doc.Pages[0].GetClientSize();
            // The same strip, 20 points high and the full page width, serves as bounds for both
            // the header and the footer templates.
            var bounds = new RectangleF(x, y, clientSize.Width, 20);
            var header = new PdfPageTemplateElement(bounds);
            //Draw the title in the header.
            string text = Resx.AppResources.CrimpingReport + "/" + toolinfo.DisplayName;
            // The title is centred in the top 12 points, above a gray rule at y 15 that is inset
            // 80 points from each side.
            header.Graphics.DrawString(text, font, PdfBrushes.Black, new RectangleF(0, 0, bounds.Width, 12), format);
            header.Graphics.DrawLine(PdfPens.Gray, new PointF(80, 15), new PointF(bounds.Width - 80, 15));
            doc.Template.Top = header;
            // Create the footer template
            var footer = new PdfPageTemplateElement(bounds);
            //Create the composite field with page number and page count
            var pageNumberField = new PdfPageNumberField(font, PdfBrushes.Black);
            var pageCountField = new PdfPageCountField(font, PdfBrushes.Black);
            // Shows the page number over the page count, for example "2 / 5" on the second of five
            // pages, drawn at x 470 in the footer.
            var compositeField = new PdfCompositeField(font, PdfBrushes.Black, "{0} / {1}", pageNumberField, pageCountField)
            {
                Bounds = footer.Bounds
            };
            //Draw the composite field in the footer
            compositeField.Draw(footer.Graphics, new PointF(470, 10));

            doc.Template.Bottom = footer;


            DrawHeader(page, font, toolinfo);
            PdfGrid pdfGrid = new PdfGrid
            {
                // Repeat the tables header in each new page
                RepeatHeader = true
            };
            PdfGridStyle tableStyle = new PdfGridStyle
            {
                Font = font
            };
            pdfGrid.Style = tableStyle;
            pdfGrid.DataSource = CreateForceTable(toolinfo);

            // Header rows get the font explicitly as well as through the grid style, so the column
            // titles also use the culture's font.
            foreach (PdfGridRow header1 in pdfGrid.Headers)
            {
                header1.Style.Font = font;
            }

            // Center the text of every column
            foreach (PdfGridColumn column in pdfGrid.Columns)
            {
                column.Format = format;
            }
            // Highlight warnings
            int columnIndex = pdfGrid.Columns.Count - 2;
            // Grid row index equals record index because CreateForceTable adds exactly one row per
            // record in Records order.
            for (int index = 0; index < toolinfo.Records.Count; index++)
            {
                if (toolinfo.Records[index].IsWarning)
                {
                    PdfGridCell pdfGridCell = pdfGrid.Rows[index].Cells[columnIndex];
                    pdfGridCell.Style.BackgroundBrush = PdfBrushes.Orange;
                    pdfGridCell.Style.TextBrush = PdfBrushes.Red;
                }
            }
            // The grid starts at y 60, below the 50-point summary block. Rows that do not fit
            // continue on new pages, with the header row repeated.
            pdfGrid.Draw(page, new PointF(0, 60));
            MemoryStream stream = new MemoryStream();
            doc.Save(stream);
            doc.Close(true);
            return stream;
        }
    }
}
