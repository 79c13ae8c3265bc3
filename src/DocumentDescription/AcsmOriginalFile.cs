/*
 * Turns an .acsm file into a library item. It activates the reader through a dialog if needed,
 * fulfils the file, records the resulting item and deletes the file if it was temporary.
 * AddOriginalFile must succeed before OpenOriginalFile can open anything, because OpenOriginalFile
 * only opens the recorded item. The dialog's success and failure handlers share a flag that
 * TryToActivate reads after the dialog returns.
 */
using System;
using System.IO;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Represents an .acsm file on the file system, that can be converted into a document.
	/// </summary>
	public class AcsmOriginalFile : OriginalFile
	{
		/// <summary>
		/// Set only by a successful AddOriginalFile and null otherwise, in which case
		/// OpenOriginalFile does nothing.
		/// </summary>
		private LibraryItem m_fulfilledItem;
		private bool m_activationResult;

		public AcsmOriginalFile(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
			: base(filename, viewModel, isTemporaryFile, isInternalDownload)
		{
		}

		public override bool AddOriginalFile()
		{
			if (!FileInfo.Exists)
			{
				return false;
			}

			if (!Reader.App.Instance.Activator.IsActivated() &&
			    !TryToActivate())
			{
				return false;
			}

			// A non-temporary file counts as sideloaded; a temporary one is an internal or
			// external download depending on IsInternalDownload.
			AcquisitionMethodType acquisitionMethodType = AcquisitionMethodType.Sideload;
			if (IsTemporaryFile)
			{
				acquisitionMethodType = IsInternalDownload
					                        ? AcquisitionMethodType.InternalDownload
					                        : AcquisitionMethodType.ExternalDownload;
			}

			bool fulfillmentSuccessful = Reader.App.Instance.Fulfiller.FulfillFile(FileInfo.FullName, acquisitionMethodType);
			if (!fulfillmentSuccessful)
			{
				return false;
			}

			// Read straight after a successful fulfillment; this is the item OpenOriginalFile will
			// open.
			m_fulfilledItem = Reader.App.Instance.Library.LastFulfilledItem;

			//Delete temporary file
			if (!IsTemporaryFile)
			{
				return true;
			}

			try
			{
				// A failed delete is ignored and the method still reports success, because
				// fulfillment has already happened.
				FileInfo.Delete();
			}
			catch (Exception)
			{
				//Fail silently.
			}

			return true;
		}

		public override void OpenOriginalFile()
		{
			//If fulfilled item is null an open will not be possible.
			if (m_fulfilledItem == null)
			{
				return;
			}

			OpenFile(m_fulfilledItem);
		}

		private bool TryToActivate()
		{
			// Reset first so that if neither handler runs, the method reports failure.
			m_activationResult = false;

			Reader.SimpleAuthorizationDialogBoxFactory dialogBoxFactory = new Reader.SimpleAuthorizationDialogBoxFactory(false, true, System.Windows.Application.Current.MainWindow);
			Reader.ActivationCompletionHandler completionHandler =
				new Reader.ActivationCompletionHandler(ActivationSucceededHandler,
				                                       ActivationFailedHandler);
			Reader.AuthorizationDialogController dialogController =
				new Reader.AuthorizationDialogController(dialogBoxFactory, completionHandler);
			dialogController.DisplayDialog();

			// A cancelled dialog shows its own message and overrides whatever the handlers
			// recorded.
			if (dialogController.ActivationCancelled)
			{
				Reader.App.DisplaySimpleMessage("ActivationForFulfillmentDeniedTitle", "ActivationForFulfillmentDeniedMessage");
				return false;
			}

			return m_activationResult;
		}

		private void ActivationSucceededHandler()
		{
			m_activationResult = true;
		}

		private void ActivationFailedHandler(Interop.RmsdkErrorInformation<Interop.ActivationError> error)
		{
			Reader.App.DisplaySimpleMessage("ActivationForFulfillmentFailedTitle", "ActivationForFulfillmentFailedMessage");

			m_activationResult = false;
		}
	}
}
