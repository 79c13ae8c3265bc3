/*
 * Supplies an EPUB cover only when the first rendered view shows nothing except one embedded GIF,
 * PNG or JPEG image that lives inside the document. It decodes that image from the document's own
 * stream data. In every other case it returns null, so the base class falls back to rendering the
 * view.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Media.Imaging;
using Fennovan.JalsaVel.Interop;
namespace Fennovan.JalsaVel.DocumentDescription
{
	public class EpubDocumentCover : DocumentCover
	{
		/// <summary>
		/// Matched in the order GIF, PNG, JPEG, and the first handler whose extension fits is used.
		/// </summary>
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

		private static StreamImageHandler GetStreamImageHandler(string url)
		{
			foreach (StreamImageHandler streamImageHandler in s_streamImageHandlers)
			{
				if (streamImageHandler.MatchExtension(url))
				{
					return streamImageHandler;
				}
			}
			return null;
		}

		/// <summary>
		/// Walks the embedded and text elements of the renderer's current view. The result is null
		/// as soon as an element breaks the one-image rule: an embed outside the document, a second
		/// recognised image, or a non-empty text element. Embeds whose extension no handler
		/// recognises are skipped.
		/// </summary>
		protected override WriteableBitmap ExtractCoverImage(IntPtr document, IntPtr renderer)
		{
			int docUrlSize = NativeCommandExecutor.Instance.GetDocUrlSize(document);
			StringBuilder docUrlBuilder = new StringBuilder(docUrlSize + 2);
			NativeCommandExecutor.Instance.GetDocUrl(document, docUrlBuilder, docUrlBuilder.Capacity);
			// The trailing slash makes the prefix match only resources inside the document. For
			// example, a document URL "d" gives the prefix "d/", and "d/images/cover.jpg" becomes
			// the relative path "images/cover.jpg".
			string docUrlPrefix = docUrlBuilder.ToString() + "/";
			IntPtr displayElementSet = NativeCommandExecutor.Instance.CreateDisplayElementSet(renderer, (int)(RmsdkDisplayElementType.Embed | RmsdkDisplayElementType.Text));
			try
			{
				int numDisplayElements = NativeCommandExecutor.Instance.GetNumDisplayElements(displayElementSet);
				WriteableBitmap result = null;
				for (int i = 0; i < numDisplayElements; i++)
				{
					IntPtr displayElement = NativeCommandExecutor.Instance.GetDisplayElement(displayElementSet, i);
					int displayElementType = NativeCommandExecutor.Instance.GetDisplayElementType(displayElement);
					if (displayElementType == (int)RmsdkDisplayElementType.Embed)
					{
						int displayElementUrlSize = NativeCommandExecutor.Instance.GetDisplayElementUrlSize(displayElement);
						StringBuilder elementUrlBuilder = new StringBuilder(displayElementUrlSize + 2);
						NativeCommandExecutor.Instance.GetDisplayElementUrl(displayElement, elementUrlBuilder, elementUrlBuilder.Capacity);
						// Decoding first lets percent-encoded element URLs compare equal to the
						// plain document prefix.
						string elementUrl = HttpUtility.UrlDecode(elementUrlBuilder.ToString());
						if (!elementUrl.StartsWith(docUrlPrefix))
						{
							return null;
						}
						StringBuilder relativePathBuilder = new StringBuilder(elementUrl);
						relativePathBuilder.Remove(0, docUrlPrefix.Length);
						string relativePath = relativePathBuilder.ToString();
						StreamImageHandler streamImageHandler = GetStreamImageHandler(relativePath);
						if (streamImageHandler != null)
						{
							if (result != null)
							{
								return null;
							}
							// If no stream data comes back, result stays null and the loop goes
							// on, so a later image may still become the cover.
							byte[] streamData = NativeCommandExecutor.Instance.GetStreamData(document, relativePath);
							if (streamData != null)
							{
								using (MemoryStream stream = new MemoryStream(streamData))
								{
									BitmapDecoder bitmapDecoder = streamImageHandler.CreateDecoder(stream);
									// Only the first frame is used, and copying it into a
									// WriteableBitmap lets the source stream close at the end of
									// the using block.
									BitmapSource source = bitmapDecoder.Frames[0];
									result = new WriteableBitmap(source);
								}
							}
						}
					}
					else if (displayElementType == (int)RmsdkDisplayElementType.Text && NativeCommandExecutor.Instance.IsElementNotEmpty(displayElement))
					{
						return null;
					}
				}
				return result;
			}
			finally
			{
				// The element set is released on every exit, including the early null returns
				// inside the loop.
				NativeCommandExecutor.Instance.DisposeDisplayElementSet(displayElementSet);
			}
		}
	}
}
