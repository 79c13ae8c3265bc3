using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Knows the file types of one kind of original file and creates its instances.
    /// </summary>
    public abstract class OriginalFileFactory
    {
        protected abstract OriginalFileType[] OriginalFileTypes { get; }

        public abstract OriginalFile CreateInstance(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload);

        /// <summary>
        /// Appends the extension of the first type whose MIME type matches the content type; an
        /// unsupported content type leaves the name unchanged.
        /// </summary>
        public virtual string AddExtension(string filename, string contentType)
        {
            foreach (OriginalFileType type in OriginalFileTypes)
            {
                if (type.MatchMimeType(contentType))
                {
                    return type.AddExtension(filename);
                }
            }

            return filename;
        }

        /// <summary>
        /// True when the name ends with one of this factory's extensions, in any letter case.
        /// </summary>
        public bool MatchExtension(string filename)
        {
            string lowerCaseFilename = filename.ToLowerInvariant();
            foreach (OriginalFileType type in OriginalFileTypes)
            {
                if (type.MatchExtension(lowerCaseFilename))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the content type starts with one of this factory's MIME types.
        /// </summary>
        public bool MatchMimeType(string contentType)
        {
            foreach (OriginalFileType type in OriginalFileTypes)
            {
                if (type.MatchMimeType(contentType))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
