// Part of the Syncfusion PDF replacement: a grid filled from a DataTable, drawn as a table that
// flows onto new pages, with the header row repeated on each page.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PdfSharp.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf.Grid
{
    public class PdfGridStyle
    {
        public PdfFont Font { get; set; }
    }

    public class PdfGridCellStyle : PdfGridStyle
    {
        public PdfBrush BackgroundBrush { get; set; }
        public PdfBrush TextBrush { get; set; }
    }

    public class PdfGridCell
    {
        public object Value { get; set; }
        public PdfGridCellStyle Style { get; } = new PdfGridCellStyle();
    }

    public class PdfGridRow
    {
        public PdfGridCellStyle Style { get; } = new PdfGridCellStyle();
        public List<PdfGridCell> Cells { get; } = new List<PdfGridCell>();
    }

    public class PdfGridColumn
    {
        public PdfStringFormat Format { get; set; }
    }

    public class PdfGrid
    {
        const float Padding = 4;

        public bool RepeatHeader { get; set; }
        public PdfGridStyle Style { get; set; } = new PdfGridStyle();
        public List<PdfGridColumn> Columns { get; } = new List<PdfGridColumn>();
        public List<PdfGridRow> Headers { get; } = new List<PdfGridRow>();
        public List<PdfGridRow> Rows { get; } = new List<PdfGridRow>();

        object dataSource;
        public object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                // Any source that is not a DataTable throws an InvalidCastException here, while
                // Syncfusion's PdfGrid also takes other sources such as lists of objects.
                var table = (DataTable)value;
                Columns.Clear();
                Headers.Clear();
                Rows.Clear();
                var header = new PdfGridRow();
                foreach (DataColumn column in table.Columns)
                {
                    Columns.Add(new PdfGridColumn());
                    header.Cells.Add(new PdfGridCell { Value = column.ColumnName });
                }
                Headers.Add(header);
                foreach (DataRow row in table.Rows)
                {
                    var gridRow = new PdfGridRow();
                    gridRow.Cells.AddRange(row.ItemArray.Select(v => new PdfGridCell { Value = v }));
                    Rows.Add(gridRow);
                }
            }
        }

        /// <summary>
        /// Syncfusion's Draw returns a PdfGridLayoutResult with the last page and bounds; this stub
        /// returns nothing.
        /// </summary>
        public void Draw(PdfPage page, PointF location)
        {
            var client = page.GetClientSize();
            float columnWidth = (client.Width - location.X) / Columns.Count;
            var gridFont = Style.Font ?? new PdfStandardFont(PdfFontFamily.Helvetica, 8);
            float y = location.Y;

            void DrawRow(PdfGridRow row)
            {
                var fonts = row.Cells.Select(c => c.Style.Font ?? row.Style.Font ?? gridFont).ToList();
                float height = fonts.Max(f => f.Height) + Padding;
                for (int i = 0; i < row.Cells.Count; i++)
                {
                    var cell = row.Cells[i];
                    float x = location.X + i * columnWidth;
                    page.Graphics.DrawRectangle(PdfPens.Black, cell.Style.BackgroundBrush ?? row.Style.BackgroundBrush, new XRect(x, y, columnWidth, height));
                    page.Graphics.DrawString(cell.Value?.ToString(), fonts[i], cell.Style.TextBrush ?? row.Style.TextBrush ?? PdfBrushes.Black,
                        new RectangleF(x, y, columnWidth, height), Columns[i].Format);
                }
                y += height;
            }

            Headers.ForEach(DrawRow);
            foreach (var row in Rows)
            {
                if (y + gridFont.Height + Padding > client.Height)
                {
                    page = page.Document.Pages.Add();
                    y = 0;
                    if (RepeatHeader)
                        Headers.ForEach(DrawRow);
                }
                DrawRow(row);
            }
        }
    }
}
