/*
 * Binds the page's login area to the shared LoginViewModel instance, and on a button click builds
 * a one-page PDF in memory with Syncfusion and opens it in a viewer page.
 */
using iPress.Resx;
using iPress.Services;
using iPress.ViewModels;
using System;
using System.IO;
using System.Threading.Tasks;
using Syncfusion.Drawing;
using Syncfusion.Licensing;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace iPress.Views
{
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();

            // Only the login stack layout gets LoginViewModel.Instance as its binding context; the
            // rest of the page keeps its own.
            login_stacklayout.BindingContext = LoginViewModel.Instance;
        }

        private async void TestButton_Clicked(object sender, EventArgs e)
        {
            await PdfTest();
        }

        async Task PdfTest()
        {
            //Create a new PDF document
            PdfDocument document = new PdfDocument();
            //Add a page
            PdfGraphics graphics = document.Pages.Add().Graphics;
            //Create a new PDF grid
            PdfGrid grid = new PdfGrid();
            //Define a standard font and font size
            PdfFont font = new PdfStandardFont(PdfFontFamily.TimesRoman, 20);
            // This replaces the Times Roman font before anything is drawn, so the mixed-script
            // text uses the CJK standard font.
            font = new PdfCjkStandardFont(PdfCjkFontFamily.HeiseiMinchoW3, 20);
            //Draw text
            graphics.DrawString("Hello 你好 World 世界 !!! 안녕 세상 ！！こんにちは", font, PdfBrushes.Black, new PointF(0, 0));
            //Save to stream
            MemoryStream stream = new MemoryStream();
            document.Save(stream);

            // Save must run before Close; the memory stream is not closed here and goes on to the
            // viewer page.
            document.Close(true);

            await Navigation.PushAsync(new iPress.Views.PdfViewerPage(stream));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Console.WriteLine("OnDisappearing");
        }
    }
}
