/*
 * Link command that accepts only AcsmOriginalFile targets; other kinds make Execute return false,
 * while download, progress and opening follow the shared base flow.
 */
using System.Windows.Threading;

using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
	public class FennovanLinkFulfillCommand : FennovanLinkFileAcquisitionCommand
	{
		public FennovanLinkFulfillCommand(string linkArgument, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing) : base(linkArgument, viewModel, dispatcher, isInternalWebBrowsing)
		{
		}

		public override bool IsExpectedFileType(OriginalFile originalFile)
		{
			return originalFile != null && originalFile is AcsmOriginalFile;
		}
	}
}
