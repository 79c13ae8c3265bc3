/*
 * Factory whose command name is "fulfill"; each CreateInstance call returns a new
 * FennovanLinkFulfillCommand built from the given link argument, view model, dispatcher and
 * browsing flag.
 */
using System.Windows.Threading;

using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
	public class FennovanLinkFulfillCommandFactory : FennovanLinkCommandFactory
	{
		protected override string CommandName
		{
			get { return "fulfill"; }
		}

		public override FennovanLinkCommand CreateInstance(string linkArgument, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
		{
			return new FennovanLinkFulfillCommand(linkArgument, viewModel, dispatcher, isInternalWebBrowsing);
		}
	}
}
