/*
 * Gives PDFs no extracted cover, so the base class renders the document's first view at its
 * natural size.
 */
using System;
using System.Windows.Media.Imaging;
namespace Fennovan.JalsaVel.DocumentDescription
{
	public class PdfDocumentCover : DocumentCover
	{
		public PdfDocumentCover(string filename)
			: base(filename)
		{
		}

		public PdfDocumentCover(IntPtr document, Uri uri)
			: base(document, uri)
		{
		}

		protected override WriteableBitmap ExtractCoverImage(IntPtr document, IntPtr renderer)
		{
			// Always null, which sends DocumentCover down its rendering path.
			return null;
		}
	}
}
