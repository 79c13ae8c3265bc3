using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Represents an original file that is a reader document (epub or pdf) on
	/// the file system.
	/// </summary>
	public class DocumentOriginalFile : OriginalFile
	{
		private LibraryItem m_itemToOpen;

		public DocumentOriginalFile(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
			: base(filename, viewModel, isTemporaryFile, isInternalDownload)
		{
		}

		public override bool AddOriginalFile()
		{
			if (!FileInfo.Exists)
			{
				return false;
			}

			// Is this document duplicated in our Library?
			m_itemToOpen = ViewModel.IsIdenticalOriginalFilePresent(FileInfo);

			// This is a new file, so lets create a new library item for it.
			if (m_itemToOpen == null)
			{
				// Sideload for local files; temporary files are downloads, internal or external
				// depending on who fetched them.
				AcquisitionMethodType acquisitionMethodType = AcquisitionMethodType.Sideload;
				if (IsTemporaryFile)
				{
					acquisitionMethodType = IsInternalDownload
						                        ? AcquisitionMethodType.InternalDownload
						                        : AcquisitionMethodType.ExternalDownload;
				}

				m_itemToOpen = ViewModel.AddNewBook(FileInfo, acquisitionMethodType, IsTemporaryFile);
			}

			// A copy that failed has added nothing.
			return m_itemToOpen != null;
		}

		public override void OpenOriginalFile()
		{
			//If there is no item to open, the opening will (and should) fail.
			if (m_itemToOpen == null)
			{
				return;
			}

			OpenFile(m_itemToOpen);
		}
	}
}
