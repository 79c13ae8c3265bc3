using System.Windows;

namespace Fennovan.JalsaVel.Reader
{
	public interface IFirstRunExperience
	{
		/// <summary>
		/// Receives whether reading the first-run marker failed, so an experience can opt out in
		/// that case.
		/// </summary>
		bool ShouldRun(bool exceptionOnReadingRegistry);

		/// <summary>
		/// Run the experience.
		/// </summary>
		/// <param name="ownerWindow">The main app window that all child dialogs should be owned by.</param>
		/// <returns>false if the user cancels out of the experience, true otherwise</returns>
		bool Run(Window ownerWindow);
	}
}
