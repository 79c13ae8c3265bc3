using System.Linq;
using System.Windows;

namespace Fennovan.JalsaVel.Reader
{
	public class FirstRunActivationExperience : IFirstRunExperience
	{
		public bool ShouldRun(bool exceptionOnReadingRegistry)
		{
			// If there was an exception on reading the registry, assume something is not right, don't attempt this experience.
			if (exceptionOnReadingRegistry)
			{
				return false;
			}

			ActivationInfo[] activationInfos = App.Instance.Activator.GetActivationInfos();

			string authVendorId = App.GetString("AuthorizationVendorId");

			// Runs only when no existing activation has the configured vendor as its authority; an
			// empty list counts as none.
			return activationInfos.All(info => info.Authority != authVendorId);
		}

		public bool Run(Window ownerWindow)
		{
			var authDialogFactory = new SimpleAuthorizationDialogBoxFactory(true, false, ownerWindow);
			var authDialogController = new AuthorizationDialogController(authDialogFactory, null);

			authDialogController.DisplayDialog();

			// Always true, so closing the authorization dialog never counts as a cancel.
			return true;
		}
	}
}
