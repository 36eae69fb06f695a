// Replacement for Syncfusion's SfPdfViewer (not served): a plain view that holds the document
// it is given; no renderer draws it.
using System.IO;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public enum AnnotationMode
    {
        None,
        Highlight,
        Underline,
        StrikeThrough,
        Ink
    }

    public class AnnotationSettings
    {
        public bool IsLocked { get; set; }
    }

    public class SfPdfViewer : View
    {
        public AnnotationMode AnnotationMode { get; set; }
        public bool IsToolbarVisible { get; set; } = true;
        public AnnotationSettings AnnotationSettings { get; } = new AnnotationSettings();
        public Stream InputFileStream { get; set; }
    }
}
