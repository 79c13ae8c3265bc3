/*
 * Chooses an image decoder by the ending of a URL. Each subclass lists its extensions and builds
 * the matching WPF decoder over a stream, all with the same creation and caching options.
 */
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace Fennovan.JalsaVel.DocumentDescription
{
	public abstract class StreamImageHandler
	{
		protected BitmapCreateOptions BitmapCreateOptions
		{
			// Decoded pixels keep the file's own pixel format instead of being converted.
			get { return BitmapCreateOptions.PreservePixelFormat; }
		}

		protected BitmapCacheOption BitmapCacheOption
		{
			get { return BitmapCacheOption.Default; }
		}

		protected abstract string[] Extensions { get; }

		public abstract BitmapDecoder CreateDecoder(Stream bitmapStream);

		public bool MatchExtension(string url)
		{
			// Plain EndsWith is case-sensitive, so "cover.PNG" does not match ".png", and a query
			// string after the extension also prevents a match.
			return Extensions.Any(e => url.EndsWith(e));
		}
	}

	public class GifStreamImageHandler : StreamImageHandler
	{
		private static readonly string[] s_extensions = {".gif"};
		protected override string[] Extensions
		{
			get { return s_extensions; }
		}

		public override BitmapDecoder CreateDecoder(Stream bitmapStream)
		{
			return new GifBitmapDecoder(bitmapStream, BitmapCreateOptions, BitmapCacheOption);
		}
	}

	public class PngStreamImageHandler : StreamImageHandler
	{
		private static readonly string[] s_extensions = { ".png" };
		protected override string[] Extensions
		{
			get { return s_extensions; }
		}

		public override BitmapDecoder CreateDecoder(Stream bitmapStream)
		{
			return new PngBitmapDecoder(bitmapStream, BitmapCreateOptions, BitmapCacheOption);
		}
	}

	public class JpegStreamImageHandler : StreamImageHandler
	{
		/// <summary>
		/// Both common JPEG endings map to the same decoder.
		/// </summary>
		private static readonly string[] s_extensions = { ".jpeg", ".jpg" };
		protected override string[] Extensions
		{
			get { return s_extensions; }
		}

		public override BitmapDecoder CreateDecoder(Stream bitmapStream)
		{
			return new JpegBitmapDecoder(bitmapStream, BitmapCreateOptions, BitmapCacheOption);
		}
	}
}
