/*
 * Provides a document's cover image and keeps a PNG copy of it in the covers folder. The filename
 * constructor reads a previously saved PNG, falling back to a bundled placeholder image. The
 * document constructor asks the subclass's ExtractCoverImage for a ready-made picture first. If
 * that returns null, it renders the document's first view into a bitmap through native callbacks
 * that lock and unlock the bitmap's back buffer. SaveFile and DeleteFile write or remove that PNG.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;
namespace Fennovan.JalsaVel.DocumentDescription
{
	public abstract class DocumentCover : DocumentFile
	{
		private const string c_bitmapExtension = ".png";

		private static readonly BitmapImage s_notFoundImage;

		/// <summary>
		/// These delegates are kept in fields so they stay referenced for as long as the object
		/// lives, while native code may still call them.
		/// </summary>
		private readonly NativeCommandExecutor.SurfaceCheckout m_surfaceCheckout = null;

		private readonly NativeCommandExecutor.SurfaceCheckin m_surfaceCheckin = null;

		private readonly NativeCommandExecutor.RequestRepaint m_requestRepaint = null;

		private readonly NativeCommandExecutor.ReportNavigation m_reportNavigation = null;

		private readonly string m_coverFilename = null;

		/// <summary>
		/// Either the loaded PNG, the extracted cover, or the same bitmap as m_currentBitmap when
		/// the cover was rendered.
		/// </summary>
		private readonly BitmapSource m_fullCover = null;

		/// <summary>
		/// Set only on the rendering path, and it is the target that SurfaceCheckout and
		/// SurfaceCheckin lock and unlock.
		/// </summary>
		private WriteableBitmap m_currentBitmap = null;

		public ImageSource CoverImage
		{
			get
			{
				return m_fullCover;
			}
		}

		static DocumentCover()
		{
			s_notFoundImage = AppSettings.GetBitmapFromAssets("cover_missing.png");
		}

		public DocumentCover(string filename)
		{
			// The cover name keeps the document's full file name and appends ".png", so
			// "books/novel.epub" maps to "novel.epub.png" inside CoversPath.
			m_coverFilename = Path.Combine(AppSettings.CoversPath, Path.GetFileName(filename) + ".png");
			m_fullCover = LoadFile(m_coverFilename);
		}

		/// <summary>
		/// The callbacks are bound before CreateRenderer because the renderer receives the repaint
		/// and navigation delegates at creation.
		/// </summary>
		public DocumentCover(IntPtr document, Uri uri)
		{
			m_coverFilename = Path.Combine(AppSettings.CoversPath, Path.GetFileName(uri.LocalPath) + ".png");
			m_surfaceCheckout = SurfaceCheckout;
			m_surfaceCheckin = SurfaceCheckin;
			m_requestRepaint = RequestRepaint;
			m_reportNavigation = ReportNavigation;
			IntPtr renderer = IntPtr.Zero;
			try
			{
				renderer = NativeCommandExecutor.Instance.CreateRenderer(document, m_requestRepaint, m_reportNavigation);
				if (renderer == IntPtr.Zero)
				{
					throw new InvalidOperationException("Renderer was not created.");
				}
				// A non-null result from the subclass wins, and the early return still passes
				// through the finally block, so the renderer is disposed on every path once it
				// exists.
				WriteableBitmap writeableBitmap = ExtractCoverImage(document, renderer);
				if (writeableBitmap != null)
				{
					m_fullCover = writeableBitmap;
					return;
				}
				// Page numbers and margins are turned off before the natural size is read, so the
				// bitmap gets the content's own dimensions at 96 DPI in Bgr32.
				NativeCommandExecutor.Instance.ShowPageNumbers(renderer, false);
				NativeCommandExecutor.Instance.SetMargins(renderer, 0.0, 0.0, 0.0, 0.0);
				Size size = NativeCommandExecutor.Instance.GetNaturalSize(renderer).Size;
				m_currentBitmap = new WriteableBitmap((int)size.Width, (int)size.Height, 96.0, 96.0, PixelFormats.Bgr32, null);
				m_fullCover = m_currentBitmap;
				CreateImage(renderer, (int)size.Height, (int)size.Width);
			}
			finally
			{
				if (renderer != IntPtr.Zero)
				{
					NativeCommandExecutor.Instance.DisposeRenderer(renderer);
				}
			}
		}

		private void CreateImage(IntPtr renderer, int height, int width)
		{
			NativeCommandExecutor.Instance.SetViewport(renderer, width, height);
			NativeCommandExecutor.Instance.RenderSurface(renderer, 0, 0, width, height, width, m_surfaceCheckout, m_surfaceCheckin);
		}

		/// <summary>
		/// Native rendering calls this before writing pixels. It locks the bitmap, marks the region
		/// as changed, and returns the raw back buffer. For example, a region from (0,0) to
		/// (600,800) becomes a 600 by 800 dirty rectangle.
		/// </summary>
		private IntPtr SurfaceCheckout(int minX, int minY, int maxX, int maxY)
		{
			m_currentBitmap.Lock();
			m_currentBitmap.AddDirtyRect(new Int32Rect(minX, minY, maxX - minX, maxY - minY));
			return m_currentBitmap.BackBuffer;
		}

		/// <summary>
		/// Releasing the lock lets WPF present the pixels written since the matching checkout.
		/// </summary>
		private void SurfaceCheckin()
		{
			m_currentBitmap.Unlock();
		}

		private void ReportNavigation()
		{
		}

		private void RequestRepaint(int xMin, int yMin, int xMax, int yMax)
		{
		}

		/// <summary>
		/// The path is turned into a file URI. OnLoad reads the whole image during EndInit, so the
		/// file is not kept open afterwards, and a missing or unreadable file raises its error
		/// inside this try.
		/// </summary>
		private BitmapSource LoadFile(string filename)
		{
			UriBuilder uriBuilder = new UriBuilder();
			uriBuilder.Scheme = "file";
			uriBuilder.Host = string.Empty;
			uriBuilder.Path = filename;
			try
			{
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.UriSource = uriBuilder.Uri;
				bitmapImage.EndInit();
				return bitmapImage;
			}
			catch (Exception)
			{
				// Each failure gets its own writable copy of the shared placeholder.
				return new WriteableBitmap(s_notFoundImage);
			}
		}

		/// <summary>
		/// Encodes m_fullCover as a single-frame PNG, replacing any existing file. Any exception
		/// while writing is swallowed, so a failed save leaves no error for the caller.
		/// </summary>
		protected override void SaveFile()
		{
			try
			{
				using (FileStream fileStream = new FileStream(m_coverFilename, FileMode.Create))
				{
					PngBitmapEncoder pngBitmapEncoder = new PngBitmapEncoder();
					pngBitmapEncoder.Frames.Add(BitmapFrame.Create(m_fullCover));
					pngBitmapEncoder.Save(fileStream);
					fileStream.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Errors from the delete are swallowed, just as in SaveFile.
		/// </summary>
		protected override void DeleteFile()
		{
			try
			{
				File.Delete(m_coverFilename);
			}
			catch (Exception)
			{
			}
		}

		protected abstract WriteableBitmap ExtractCoverImage(IntPtr document, IntPtr renderer);
	}
}
