/*
 * Factory whose command name is "download"; each CreateInstance call returns a new
 * FennovanLinkDownloadCommand built from the given link argument, view model, dispatcher and
 * browsing flag.
 */
using System.Windows.Threading;

using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
	public class FennovanLinkDownloadCommandFactory : FennovanLinkCommandFactory
	{
		protected override string CommandName
		{
			get { return "download"; }
		}

		public override FennovanLinkCommand CreateInstance(string linkArgument, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
		{
			return new FennovanLinkDownloadCommand(linkArgument, viewModel, dispatcher, isInternalWebBrowsing);
		}
	}
}
