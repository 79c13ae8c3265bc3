using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Represents a factory that can return a list of supported original file types,
	/// and can be used to create a new concrete instance of an OriginalFile.
	/// </summary>
	public class DocumentOriginalFileFactory : OriginalFileFactory
	{
		private static readonly OriginalFileType[] s_originalFileTypes;

		protected override OriginalFileType[] OriginalFileTypes
		{
			get { return s_originalFileTypes; }
		}

		static DocumentOriginalFileFactory()
		{
			// Only EPUB and PDF are recognised by this factory.
			s_originalFileTypes = new[]
				{
					new OriginalFileType(".epub", "application/epub+zip"),
					new OriginalFileType(".pdf", "application/pdf")
				};
		}

		public override OriginalFile CreateInstance(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
		{
			return new DocumentOriginalFile(filename, viewModel, isTemporaryFile, isInternalDownload);
		}

		/// <summary>
		/// Uses the first type whose MIME type matches; an unsupported content type leaves the name
		/// unchanged.
		/// </summary>
		public override string AddExtension(string filename, string contentType)
		{
			foreach (OriginalFileType type in s_originalFileTypes)
			{
				if (type.MatchMimeType(contentType))
				{
					return type.AddExtension(filename);
				}
			}

			// Return same string if not supported.
			return filename;
		}
	}
}
