/*
 * Lets OriginalFile's CreateOriginalFile methods recognise .acsm files, by file name or by
 * download content type, and build an AcsmOriginalFile for them; the base class's matching walks
 * the single file type set up here.
 */
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Represents a factory for .acsm files, which are fulfilled into documents.
    /// </summary>
    public class AcsmOriginalFileFactory : OriginalFileFactory
    {
        private static readonly OriginalFileType[] s_originalFileTypes;

        protected override OriginalFileType[] OriginalFileTypes
        {
            get { return s_originalFileTypes; }
        }

        static AcsmOriginalFileFactory()
        {
            s_originalFileTypes = new[]
                {
                    new OriginalFileType(".acsm", "application/vnd.adobe.adept+xml")
                };
        }

        public override OriginalFile CreateInstance(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
        {
            // Reached only when DocumentOriginalFileFactory, which comes first in OriginalFile's
            // list, did not match.
            return new AcsmOriginalFile(filename, viewModel, isTemporaryFile, isInternalDownload);
        }
    }
}
