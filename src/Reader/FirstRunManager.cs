/*
 * Runs first-launch dialogs once: the non-skippable EULA set first, then the skippable activation
 * set. A registry string marks completion and is written only after every non-skippable experience
 * finishes, so declining the EULA repeats the sequence next launch, while a skippable one is not
 * offered again once the marker is saved.
 */
using System.Windows;

using Fennovan.JalsaVel.Settings;
using Microsoft.Win32;

namespace Fennovan.JalsaVel.Reader
{
	public class FirstRunManager
	{
		private const string c_firstRunExperienceRegValue = "FXP";
		private const string c_firstRunExperienceTrueString = "510";
		private const string c_disableFirstRunExperienceTrue = "true";

		private readonly IFirstRunExperience[] m_nonSkippableExperiences;
		private readonly IFirstRunExperience[] m_skippableExperiences;

		private readonly Window m_ownerWindow;

		public FirstRunManager(Window ownerWindow)
		{
			m_ownerWindow = ownerWindow;

			m_nonSkippableExperiences = new IFirstRunExperience[]
				{
					new FirstRunEulaExperience()
				};
			m_skippableExperiences = new IFirstRunExperience[]
				{
					new FirstRunActivationExperience()
				};
		}

		public void Run()
		{
			// A resource switch turns the whole sequence off.
			if (App.GetString("DisableFirstRunExperience") == c_disableFirstRunExperienceTrue)
			{
				return;
			}

			bool exceptionOnReadingRegistry = false;
			RegistryKey reg = null;
			try
			{
				reg = AppSettings.GetAppRegistrykey();
				var val = reg.GetValue(c_firstRunExperienceRegValue);
				string valString = val != null ? val.ToString() : null;
				// Only the exact marker string counts; a missing or different value lets the
				// experiences run.
				if (!string.IsNullOrEmpty(valString) && valString == c_firstRunExperienceTrueString)
				{
					return;
				}
			}
			catch
			{
				// A failed read still runs the sequence, but the flag lets each experience decide;
				// if opening the key failed, reg stays null and no marker is written.
				exceptionOnReadingRegistry = true;
			}

			if (!RunFirstRunExperienceSet(m_nonSkippableExperiences, exceptionOnReadingRegistry))
			{
				return;
			}

			try
			{
				if (reg != null)
				{
					reg.SetValue(c_firstRunExperienceRegValue, c_firstRunExperienceTrueString, RegistryValueKind.String);
				}
			}
			catch
			{
				// allow this to fail if we cannnot write the key out
			}

			RunFirstRunExperienceSet(m_skippableExperiences, exceptionOnReadingRegistry);
		}

		private bool RunFirstRunExperienceSet(IFirstRunExperience[] experienceSet, bool exceptionOnReadingRegistry)
		{
			foreach (IFirstRunExperience experience in experienceSet)
			{
				// Experiences whose ShouldRun is false are skipped; the first Run returning false
				// stops the rest of the set.
				if (experience.ShouldRun(exceptionOnReadingRegistry) && !experience.Run(m_ownerWindow))
				{
					// the user canceled out of an experience, stop everything
					return false;
				}
			}

			return true;
		}
	}
}
