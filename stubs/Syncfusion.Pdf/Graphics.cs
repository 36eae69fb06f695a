// Part of the Syncfusion PDF replacement: fonts, brushes, pens, images, string formats and the
// page graphics. Drawing is recorded and played onto PDFsharp pages when the document is saved,
// so templates and page fields can be drawn on every page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using Syncfusion.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public enum PdfFontFamily
    {
        Helvetica,
        TimesRoman,
        Courier
    }

    [Flags]
    public enum PdfFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2
    }

    public enum PdfCjkFontFamily
    {
        HeiseiMinchoW3,
        SinoTypeSongLightTaiwan
    }

    /// <summary>
    /// Serves font files to PDFsharp: the standard fonts from Debian's fonts-liberation, the CJK
    /// font from fonts-arphic-gbsn00lp (a Song face with Simplified Chinese, Latin letters and
    /// digits, as a CJK standard font has), and TrueType fonts the app hands in as streams.
    /// </summary>
    class FontFiles : IFontResolver
    {
        const string Folder = "/usr/share/fonts/truetype/";
        static readonly Dictionary<string, byte[]> loaded = new Dictionary<string, byte[]>();

        static FontFiles()
        {
            GlobalFontSettings.FontResolver = new FontFiles();
        }

        public static XFont Font(string family, float size, PdfFontStyle style)
        {
            return new XFont(family, size, (XFontStyleEx)(int)style, new XPdfFontOptions(PdfFontEncoding.Unicode));
        }

        public static string Register(byte[] data)
        {
            string family;
            using (var sha = SHA256.Create())
                family = "ttf-" + BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").Substring(0, 16);
            lock (loaded)
                loaded[family] = data;
            return family;
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string face = familyName + (isBold ? "-Bold" : "") + (isItalic ? "-Italic" : "");
            bool known = familyName.StartsWith("Liberation");
            return new FontResolverInfo(known ? face : familyName, !known && isBold, !known && isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            lock (loaded)
                if (loaded.TryGetValue(faceName, out var data))
                    return data;
            if (faceName == "CJK")
                return File.ReadAllBytes(Folder + "arphic-gbsn00lp/gbsn00lp.ttf");
            string file = faceName.EndsWith("Sans") || faceName.EndsWith("Serif") || faceName.EndsWith("Mono") ? faceName + "-Regular" : faceName.Replace("-Bold-Italic", "-BoldItalic");
            return File.ReadAllBytes(Folder + "liberation/" + file + ".ttf");
        }
    }

    public abstract class PdfFont
    {
        protected PdfFont(float size)
        {
            Size = size;
        }

        public float Size { get; }
        internal abstract XFont XFont { get; }
        internal float Height => Size * 1.2f;
    }

    public class PdfStandardFont : PdfFont
    {
        readonly XFont font;

        public PdfStandardFont(PdfFontFamily family, float size, PdfFontStyle style = PdfFontStyle.Regular) : base(size)
        {
            // Syncfusion writes Helvetica, Times or Courier as PDF standard fonts; this stub
            // embeds a Liberation face instead, so text widths and the file's font resources
            // differ.
            string name = family == PdfFontFamily.TimesRoman ? "Liberation Serif" : family == PdfFontFamily.Courier ? "Liberation Mono" : "Liberation Sans";
            font = FontFiles.Font(name.Replace(" ", ""), size, style);
        }

        internal override XFont XFont => font;
    }

    public class PdfCjkStandardFont : PdfFont
    {
        readonly XFont font;

        public PdfCjkStandardFont(PdfCjkFontFamily family, float size) : base(size)
        {
            // The family argument is ignored and every PdfCjkStandardFont uses one Song font file,
            // while Syncfusion draws the CJK font named by the family.
            font = FontFiles.Font("CJK", size, PdfFontStyle.Regular);
        }

        internal override XFont XFont => font;
    }

    public class PdfTrueTypeFont : PdfFont
    {
        readonly XFont font;

        public PdfTrueTypeFont(Stream fontStream, float size) : base(size)
        {
            var data = new MemoryStream();
            fontStream.CopyTo(data);
            font = FontFiles.Font(FontFiles.Register(data.ToArray()), size, PdfFontStyle.Regular);
        }

        internal override XFont XFont => font;
    }

    public class PdfBrush
    {
        internal PdfBrush(XColor color)
        {
            Brush = new XSolidBrush(color);
        }

        internal XBrush Brush { get; }
    }

    public static class PdfBrushes
    {
        public static PdfBrush Black { get; } = new PdfBrush(XColors.Black);
        public static PdfBrush Orange { get; } = new PdfBrush(XColors.Orange);
        public static PdfBrush Red { get; } = new PdfBrush(XColors.Red);
    }

    public class PdfPen
    {
        internal PdfPen(XColor color, double width)
        {
            Pen = new XPen(color, width);
        }

        internal XPen Pen { get; }
    }

    public static class PdfPens
    {
        public static PdfPen Black { get; } = new PdfPen(XColors.Black, 0.5);
        public static PdfPen Gray { get; } = new PdfPen(XColors.Gray, 1);
    }

    public abstract class PdfImage
    {
        internal abstract XImage Image { get; }
    }

    public class PdfBitmap : PdfImage
    {
        readonly XImage image;

        public PdfBitmap(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            data.Position = 0;
            image = XImage.FromStream(data);
        }

        internal override XImage Image => image;
    }

    public enum PdfTextAlignment
    {
        Left,
        Center,
        Right
    }

    public enum PdfVerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }

    public class PdfStringFormat
    {
        public PdfTextAlignment Alignment { get; set; }
        public PdfVerticalAlignment LineAlignment { get; set; }

        internal XStringFormat XFormat => new XStringFormat
        {
            Alignment = (XStringAlignment)(int)Alignment,
            LineAlignment = LineAlignment == PdfVerticalAlignment.Top ? XLineAlignment.Near : LineAlignment == PdfVerticalAlignment.Middle ? XLineAlignment.Center : XLineAlignment.Far
        };
    }

    /// <summary>
    /// The page being played: its number and the document's page count.
    /// </summary>
    internal class PageContext
    {
        public int Number;
        public int Count;
    }

    public class PdfGraphics
    {
        readonly List<Action<XGraphics, PageContext>> operations = new List<Action<XGraphics, PageContext>>();

        internal void Record(Action<XGraphics, PageContext> operation) => operations.Add(operation);

        internal void Play(XGraphics g, PageContext page, double x, double y)
        {
            var state = g.Save();
            g.TranslateTransform(x, y);
            foreach (var operation in operations)
                operation(g, page);
            g.Restore(state);
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, PointF point)
        {
            Record((g, p) => g.DrawString(s ?? "", font.XFont, brush.Brush, point.X, point.Y, XStringFormats.TopLeft));
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, RectangleF layoutRectangle, PdfStringFormat format)
        {
            var rect = new XRect(layoutRectangle.X, layoutRectangle.Y, layoutRectangle.Width, layoutRectangle.Height);
            var xformat = (format ?? new PdfStringFormat()).XFormat;
            Record((g, p) => g.DrawString(s ?? "", font.XFont, brush.Brush, rect, xformat));
        }

        public void DrawLine(PdfPen pen, PointF point1, PointF point2)
        {
            Record((g, p) => g.DrawLine(pen.Pen, point1.X, point1.Y, point2.X, point2.Y));
        }

        public void DrawImage(PdfImage image, PointF point, SizeF size)
        {
            Record((g, p) => g.DrawImage(image.Image, point.X, point.Y, size.Width, size.Height));
        }

        internal void DrawRectangle(PdfPen pen, PdfBrush brush, XRect rect)
        {
            Record((g, p) =>
            {
                if (brush != null)
                    g.DrawRectangle(brush.Brush, rect);
                g.DrawRectangle(pen.Pen, rect);
            });
        }
    }
}
