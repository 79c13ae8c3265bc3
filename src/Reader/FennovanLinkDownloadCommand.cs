/*
 * Link command that accepts only DocumentOriginalFile targets, so Execute returns false for any
 * other OriginalFile kind before downloading.
 */
using System.Windows.Threading;

using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
	public class FennovanLinkDownloadCommand : FennovanLinkFileAcquisitionCommand
	{
		public FennovanLinkDownloadCommand(string linkArgument, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
			: base(linkArgument, viewModel, dispatcher, isInternalWebBrowsing)
		{
		}

		/// <summary>
		/// Narrows the base check; the shared download flow starts only when this returns true.
		/// </summary>
		public override bool IsExpectedFileType(OriginalFile originalFile)
		{
			return originalFile != null && originalFile is DocumentOriginalFile;
		}
	}
}
