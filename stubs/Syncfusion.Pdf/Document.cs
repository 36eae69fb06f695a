// Part of the Syncfusion PDF replacement: the document, its pages, page templates and the page
// number fields, saved through PDFsharp.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public class PdfMargins
    {
        public float Left { get; set; } = 40;
        public float Top { get; set; } = 40;
        public float Right { get; set; } = 40;
        public float Bottom { get; set; } = 40;
    }

    public class PdfPageSettings
    {
        /// <summary>
        /// A4 in points.
        /// </summary>
        public SizeF Size { get; set; } = new SizeF(595, 842);
        public PdfMargins Margins { get; } = new PdfMargins();
    }

    public class PdfDocumentTemplate
    {
        public PdfPageTemplateElement Top { get; set; }
        public PdfPageTemplateElement Bottom { get; set; }
    }

    public class PdfPageTemplateElement
    {
        public PdfPageTemplateElement(RectangleF bounds)
        {
            Bounds = bounds;
        }

        public RectangleF Bounds { get; }
        public PdfGraphics Graphics { get; } = new PdfGraphics();
    }

    public class PdfPage
    {
        internal PdfPage(PdfDocument document)
        {
            Document = document;
        }

        internal PdfDocument Document { get; }
        public PdfGraphics Graphics { get; } = new PdfGraphics();

        /// <summary>
        /// The page less its margins and the top and bottom templates.
        /// </summary>
        public SizeF GetClientSize()
        {
            var settings = Document.PageSettings;
            return new SizeF(settings.Size.Width - settings.Margins.Left - settings.Margins.Right,
                settings.Size.Height - settings.Margins.Top - settings.Margins.Bottom - (Document.Template.Top?.Bounds.Height ?? 0) - (Document.Template.Bottom?.Bounds.Height ?? 0));
        }
    }

    public class PdfPageCollection : IEnumerable<PdfPage>
    {
        readonly PdfDocument document;
        readonly List<PdfPage> pages = new List<PdfPage>();

        internal PdfPageCollection(PdfDocument document)
        {
            this.document = document;
        }

        public PdfPage Add()
        {
            var page = new PdfPage(document);
            pages.Add(page);
            return page;
        }

        public PdfPage this[int index] => pages[index];
        public int Count => pages.Count;
        public IEnumerator<PdfPage> GetEnumerator() => pages.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => pages.GetEnumerator();
    }

    public class PdfDocument
    {
        public PdfDocument()
        {
            Pages = new PdfPageCollection(this);
        }

        public PdfPageSettings PageSettings { get; } = new PdfPageSettings();
        public PdfPageCollection Pages { get; }
        public PdfDocumentTemplate Template { get; } = new PdfDocumentTemplate();

        public void Save(Stream stream)
        {
            using (var pdf = new PdfSharp.Pdf.PdfDocument())
            {
                var settings = PageSettings;
                var margins = settings.Margins;
                float top = Template.Top?.Bounds.Height ?? 0;
                float bottom = Template.Bottom?.Bounds.Height ?? 0;
                int number = 0;
                foreach (var page in Pages)
                {
                    var context = new PageContext { Number = ++number, Count = Pages.Count };
                    var target = pdf.AddPage();
                    target.Width = XUnit.FromPoint(settings.Size.Width);
                    target.Height = XUnit.FromPoint(settings.Size.Height);
                    using (var g = XGraphics.FromPdfPage(target))
                    {
                        page.Graphics.Play(g, context, margins.Left, margins.Top + top);
                        Template.Top?.Graphics.Play(g, context, margins.Left, margins.Top);
                        Template.Bottom?.Graphics.Play(g, context, margins.Left, settings.Size.Height - margins.Bottom - bottom);
                    }
                }
                pdf.Save(stream, false);
            }
        }

        /// <summary>
        /// The body is empty here, so this stub releases nothing. In Syncfusion, Close closes the
        /// document, and with completely set to true it disposes the document entirely.
        /// </summary>
        public void Close(bool completely)
        {
        }
    }

    public abstract class PdfAutomaticField
    {
        protected PdfAutomaticField(PdfFont font, PdfBrush brush)
        {
            Font = font;
            Brush = brush;
        }

        public PdfFont Font { get; }
        public PdfBrush Brush { get; }
        public RectangleF Bounds { get; set; }

        internal abstract string Value(PageContext page);

        public void Draw(PdfGraphics graphics, PointF location)
        {
            graphics.Record((g, page) => g.DrawString(Value(page), Font.XFont, Brush.Brush, location.X, location.Y, XStringFormats.TopLeft));
        }
    }

    public class PdfPageNumberField : PdfAutomaticField
    {
        public PdfPageNumberField(PdfFont font, PdfBrush brush) : base(font, brush)
        {
        }

        internal override string Value(PageContext page) => page.Number.ToString();
    }

    public class PdfPageCountField : PdfAutomaticField
    {
        public PdfPageCountField(PdfFont font, PdfBrush brush) : base(font, brush)
        {
        }

        internal override string Value(PageContext page) => page.Count.ToString();
    }

    /// <summary>
    /// Text with the values of other fields put in its {0}, {1}, ... places.
    /// </summary>
    public class PdfCompositeField : PdfAutomaticField
    {
        readonly string text;
        readonly PdfAutomaticField[] fields;

        public PdfCompositeField(PdfFont font, PdfBrush brush, string text, params PdfAutomaticField[] list) : base(font, brush)
        {
            this.text = text;
            fields = list;
        }

        internal override string Value(PageContext page) => string.Format(text, fields.Select(f => (object)f.Value(page)).ToArray());
    }
}
