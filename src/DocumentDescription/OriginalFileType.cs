/*
 * Pairs a file extension with a MIME type so that file names and content types can be matched
 * against it.
 */
namespace Fennovan.JalsaVel.DocumentDescription
{
	public class OriginalFileType
	{
		private readonly string m_extension;

		private readonly string m_mimeType;

		public OriginalFileType(string extension, string mimeType)
		{
			m_extension = extension;
			m_mimeType = mimeType;
		}

		public bool MatchExtension(string filename)
		{
			// Case-sensitive suffix test on the whole name, so ".PDF" does not match ".pdf".
			return filename.EndsWith(m_extension);
		}

		public bool MatchMimeType(string contentType)
		{
			// A prefix test, so a content type carrying parameters such as "application/pdf;
			// charset=x" still matches "application/pdf".
			return contentType.StartsWith(m_mimeType);
		}

		public string AddExtension(string filename)
		{
			return filename + m_extension;
		}
	}
}
