/*
 * Shows an in-memory PDF with annotations locked and, on export, writes its bytes to review.pdf at
 * the path Constants.GetPdfPath gives, then opens the platform share sheet for that file.
 */
using System;
using System.Diagnostics;
using System.IO;

using iPress.Resx;
using iPress.Services;

using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfPdfViewer.XForms;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace iPress.Views
{
	public partial class PdfViewerPage : ContentPage
	{
		private MemoryStream _pdf;

		/// <summary>
		/// Set while an export runs so repeat taps return at once; the finally block clears it even
		/// when writing or sharing throws.
		/// </summary>
		private bool _isbusy;
		
		public PdfViewerPage(MemoryStream pdf)
		{
			InitializeComponent();

			pdfViewer.AnnotationSettings.IsLocked = true;

			pdfViewer.InputFileStream = _pdf = pdf;
		}

		private async void Export_Clicked(System.Object sender, System.EventArgs e)
		{
			if (_isbusy)
			{
				return;
			}

			try
			{
				_isbusy = true;

				string file = Constants.GetPdfPath("review.pdf");

				// ToArray copies the whole buffer whatever the stream's Position is, so the viewer
				// having read the stream does not shorten the file.
				await File.WriteAllBytesAsync(file, _pdf.ToArray());

				await Share.RequestAsync(new ShareFileRequest { Title = Title, File = new ShareFile(file) });
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex);
			}
			finally
			{
				_isbusy = false;
			}
		}
	}
}
