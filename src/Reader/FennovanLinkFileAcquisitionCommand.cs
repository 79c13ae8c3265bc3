/*
 * Downloads the file a link points to and adds it to the library. Execute parses the link into a
 * Uri, picks an OriginalFile kind from the link itself or, failing that, from the Content-Type of
 * an HTTP HEAD response, and lets subclasses veto it through IsExpectedFileType. The download then
 * runs on the dispatcher behind a modal progress dialog, and the completion handler closes that
 * dialog and reports an error, stays silent on cancel, or adds the file and offers to open it.
 * m_downloadProgressDialogBox doubles as a busy marker, so one command instance runs one download
 * at a time.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;

using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
	public class FennovanLinkFileAcquisitionCommand : FennovanLinkCommand
	{
		private DownloadProgressDialogBox m_downloadProgressDialogBox;

		private OriginalFile m_originalFile;
		private readonly Uri m_target;

		public FennovanLinkFileAcquisitionCommand(string linkArgument, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
			: base(viewModel, dispatcher, isInternalWebBrowsing)
		{
			try
			{
				// An invalid, relative or null link throws here; the null target makes Execute
				// return false with no network access.
				m_target = new Uri(linkArgument);
			}
			catch (Exception)
			{
				m_target = null;
			}
		}

		public override bool Execute()
		{
			if (m_target == null)
			{
				return false;
			}

			// First try to find the right OriginalFile instance by its file extension.
			OriginalFile originalFile = OriginalFile.CreateOriginalFile(m_target, ViewModel, IsInternalWebBrowsing);

			if (originalFile == null)
			{
				// If not succeeded, find the right OriginalFile instance by checking the out-of-band content type of the server.
				try
				{
					WebRequest request = WebRequest.Create(m_target);
					// HEAD fetches only the headers, which is enough to read the content type
					// without the body.
					request.Method = "HEAD";

					using (WebResponse response = request.GetResponse())
					{
						HttpWebResponse httpWebResponse = response as HttpWebResponse;
						// A non-HTTP response gives no usable content type, so the link is
						// rejected.
						if (httpWebResponse == null)
						{
							return false;
						}
						originalFile = OriginalFile.CreateOriginalFile(m_target, httpWebResponse.ContentType, ViewModel, IsInternalWebBrowsing);
						if (originalFile == null)
						{
							return false;
						}
					}
				}
				catch (Exception)
				{
					return false;
				}
			}

			if (!IsExpectedFileType(originalFile))
			{
				return false;
			}

			PerformDownloadTask downloadTask = DownloadFile;
			// Invoke is synchronous, so Execute returns true only after DownloadFile returns,
			// which is after its modal dialog closes.
			Dispatcher.Invoke(downloadTask, m_target, originalFile);

			return true;
		}

		private delegate void PerformDownloadTask(Uri uri, OriginalFile originalFile);

		private void DownloadFile(Uri uri, OriginalFile originalFile)
		{
			// A non-null dialog means a download is already running; the new request is refused
			// with a message.
			if (m_downloadProgressDialogBox != null)
			{
				App.DisplaySimpleMessage("DownloadStillGoingOnTitle", "DownloadStillGoingOnMessage");
				return;
			}

			// Stored because the completion handler gets only event args and needs to know which
			// file to add and open.
			m_originalFile = originalFile;

			WebClient webClient = new WebClient();
			webClient.DownloadFileCompleted += OnDownloadComplete;
			m_downloadProgressDialogBox = new DownloadProgressDialogBox(webClient, "DownloadProgressTitle", "DownloadProgressMessage");
			m_downloadProgressDialogBox.Owner = App.Instance.MainWindow;
			webClient.DownloadProgressChanged += m_downloadProgressDialogBox.OnDonwloadProgress;
			webClient.DownloadFileAsync(uri, m_originalFile.Filename);

			// Modal; the completion path closes it, which ends this call.
			m_downloadProgressDialogBox.ShowDialog();
		}

		private delegate void PerformShowDownloadAbnormalEnd(bool wasError);

		public void OnDownloadComplete(object sender, AsyncCompletedEventArgs e)
		{
			if (e.Error != null || e.Cancelled)
			{
				PerformShowDownloadAbnormalEnd showDownloadAbnormalEnd = ShowDownloadAbnormalEnd;
				// Cancelled takes precedence over an error: a cancelled download passes false and
				// just closes the dialog.
				Dispatcher.Invoke(showDownloadAbnormalEnd, !(e.Cancelled));
				return;
			}

			Dispatcher.Invoke(new Action(OpenDownloadedFile));
		}

		private void ShowDownloadAbnormalEnd(bool wasError)
		{
			m_downloadProgressDialogBox.Close();
			// Clearing the field lets DownloadFile accept the next request.
			m_downloadProgressDialogBox = null;

			if (wasError)
			{
				App.DisplaySimpleMessage("DonwloadProgressErrorTitle", "DownloadProgressErrorMessage");
			}
		}

		private void OpenDownloadedFile()
		{
			m_downloadProgressDialogBox.Close();
			m_downloadProgressDialogBox = null;
			// If adding fails, no open prompt is shown; the progress dialog is already closed.
			if (!m_originalFile.AddOriginalFile())
			{
				return;
			}

			OpenDownloadedBookDialogBox openDownloadedBookDialogBox = new OpenDownloadedBookDialogBox(IsInternalWebBrowsing ? "DownloadMoreButton" : "DownloadedBookClose");
			openDownloadedBookDialogBox.Owner = App.Instance.MainWindow;
			openDownloadedBookDialogBox.ShowDialog();
			if (openDownloadedBookDialogBox.ReadNow)
			{
				m_originalFile.OpenOriginalFile();
			}
		}

		/// <summary>
		/// The base accepts any non-null file; subclasses narrow this to one kind.
		/// </summary>
		public virtual bool IsExpectedFileType(OriginalFile originalFile)
		{
			return originalFile != null;
		}
	}
}
