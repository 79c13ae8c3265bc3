using System;
using System.IO;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Media.Imaging;
using Fennovan.JalsaVel.Interop;
namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Takes the cover from a first screen that holds exactly one image stored in the book and no
	/// other content.
	/// </summary>
	public class EpubDocumentCover : DocumentCover
	{
		private static StreamImageHandler[] s_streamImageHandlers;

		static EpubDocumentCover()
		{
			s_streamImageHandlers = new StreamImageHandler[3]
			{
				new GifStreamImageHandler(),
				new PngStreamImageHandler(),
				new JpegStreamImageHandler()
			};
		}

		public EpubDocumentCover(string filename)
			: base(filename)
		{
		}

		public EpubDocumentCover(IntPtr document, Uri uri)
			: base(document, uri)
		{
		}

		/// <summary>
		/// Returns the first handler whose extension matches, or null when the format is not GIF,
		/// PNG or JPEG.
		/// </summary>
		private static StreamImageHandler GetStreamImageHandler(string url)
		{
			StreamImageHandler[] array = s_streamImageHandlers;
			foreach (StreamImageHandler streamImageHandler in array)
			{
				if (streamImageHandler.MatchExtension(url))
				{
					return streamImageHandler;
				}
			}
			return null;
		}

		protected override WriteableBitmap ExtractCoverImage(IntPtr document, IntPtr renderer)
		{
			int docUrlSize = NativeCommandExecutor.Instance.GetDocUrlSize(document);
			// Two extra characters of capacity leave room beyond the reported length.
			StringBuilder stringBuilder = new StringBuilder(docUrlSize + 2);
			NativeCommandExecutor.Instance.GetDocUrl(document, stringBuilder, stringBuilder.Capacity);
			// The trailing slash makes the prefix strip leave a path relative to the document,
			// e.g. "doc/images/c.jpg" becomes "images/c.jpg".
			string text = stringBuilder.ToString() + "/";
			IntPtr displayElementSet = NativeCommandExecutor.Instance.CreateDisplayElementSet(renderer, 12);
			try
			{
				int numDisplayElements = NativeCommandExecutor.Instance.GetNumDisplayElements(displayElementSet);
				WriteableBitmap result = null;
				for (int i = 0; i < numDisplayElements; i++)
				{
					IntPtr displayElement = NativeCommandExecutor.Instance.GetDisplayElement(displayElementSet, i);
					int displayElementType = NativeCommandExecutor.Instance.GetDisplayElementType(displayElement);
					if (displayElementType == 8)
					{
						int displayElementUrlSize = NativeCommandExecutor.Instance.GetDisplayElementUrlSize(displayElement);
						StringBuilder stringBuilder2 = new StringBuilder(displayElementUrlSize + 2);
						NativeCommandExecutor.Instance.GetDisplayElementUrl(displayElement, stringBuilder2, stringBuilder2.Capacity);
						string text2 = HttpUtility.UrlDecode(stringBuilder2.ToString());
						// An image outside the document cannot be read from its streams, so the
						// screen falls back to rendering.
						if (!text2.StartsWith(text))
						{
							return null;
						}
						StringBuilder stringBuilder3 = new StringBuilder(text2);
						stringBuilder3.Remove(0, text.Length);
						string text3 = stringBuilder3.ToString();
						StreamImageHandler streamImageHandler = GetStreamImageHandler(text3);
						if (streamImageHandler != null)
						{
							// More than one image on the screen means it is not a plain cover, so
							// rendering is used instead.
							if (result != null)
							{
								return null;
							}
							byte[] streamData = NativeCommandExecutor.Instance.GetStreamData(document, text3);
							if (streamData != null)
							{
								using (MemoryStream stream = new MemoryStream(streamData))
								{
									BitmapDecoder bitmapDecoder = streamImageHandler.CreateDecoder(stream);
									// Only the first frame is used, so an animated GIF gives its
									// first frame.
									BitmapSource source = bitmapDecoder.Frames[0];
									result = new WriteableBitmap(source);
								}
							}
						}
					}
					else if (displayElementType == 4 && NativeCommandExecutor.Instance.IsElementNotEmpty(displayElement))
					{
						return null;
					}
				}
				return result;
			}
			finally
			{
				// Released on every return path, including the early null returns.
				NativeCommandExecutor.Instance.DisposeDisplayElementSet(displayElementSet);
			}
		}
	}
}
