using System;
using System.Windows;

using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.Reader
{
	public class FirstRunEulaExperience : IFirstRunExperience
	{
		/// <summary>
		/// Any value other than the exact string "true", including a different case, skips the
		/// EULA.
		/// </summary>
		public bool ShouldRun(bool exceptionOnReadingRegistry)
		{
			// We show the EULA dialog box only if the DisplayEula string is "true".
			return App.GetString("DisplayEula") == "true";
		}

		public bool Run(Window ownerWindow)
		{
			// Show the EULA dialog box, and shutdown if the user declines
			bool? dialogResponse = null;
			try
			{
				EulaDialogBox eulaDialogBox = new EulaDialogBox() {Owner = ownerWindow};
				dialogResponse = eulaDialogBox.ShowDialog();
			}
			catch (Exception)
			{
				// A failure showing the dialog is handled like declining, so the app never
				// continues without an answer.
				dialogResponse = null;
			}

			if (dialogResponse == null || dialogResponse.Value == false)
			{
				// The user either declined the EULA or something went wrong and we should
				// shutdown the app and not continue.
				Application.Current.Shutdown();
				return false;
			}

			return true;
		}
	}
}
