using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Fennovan.JalsaVel.Pages
{
	using Fennovan.JalsaVel.Controls;
	using Fennovan.JalsaVel.DocumentDescription;
	using Fennovan.JalsaVel.Interop;
	using Fennovan.JalsaVel.Reader;
	using Fennovan.JalsaVel.Settings;
	using Fennovan.JalsaVel.ViewModels;

	/// <summary>
	/// Interaction logic for ItemInfoDialogBox.xaml
	/// </summary>
	public partial class ItemInfoDialogBox : ReaderDialog
	{
		#region data
		private readonly LibraryItem m_libraryItem;
		private readonly ILibraryPage m_libraryPage;
		private readonly LibraryViewModel m_viewModel;
		#endregion

		/// <summary>
		/// Initializes a new instance of <see cref="ItemInfoDialogBox"/>.
		/// </summary>
		/// <param name="libraryItem">the libraryItem whose info this dialog box should display.</param>
		/// <param name="libraryPage">the libraryPage currently containing this dialog box.</param>
		/// <param name="viewModel">the view model that we will use to delete items from.</param>
		public ItemInfoDialogBox(LibraryItem libraryItem, ILibraryPage libraryPage, LibraryViewModel viewModel)
		{
			InitializeComponent();

			m_libraryItem = libraryItem;
			m_libraryPage = libraryPage;
			m_viewModel = viewModel;

			TitleTextBox.Text = m_libraryItem.Name;
			FormatTextBox.Text = m_libraryItem.TypeCharacteristics.TypeName;
			AddedDateTextBox.Text = AppSettings.ConvertDateTimeToFormattedString(m_libraryItem.AddDate.ToLocalTime());

			// Only display Return button for DRM'ed books.
			ReturnButton.Visibility =
				m_libraryItem.LoanExpirationDate.HasValue ? Visibility.Visible : Visibility.Collapsed;

			// Exactly one of the two branches below must match, and each returns; any other
			// LibraryItem subtype falls through to the exception.
			var docLibraryItem = m_libraryItem as DocumentLibraryItem;
			if (docLibraryItem != null)
			{
				FillFieldsForValidDocument(docLibraryItem);
				return;
			}

			var unloadedDocLibraryItem = m_libraryItem as UnloadedDocumentLibraryItem;
			if (unloadedDocLibraryItem != null)
			{
				RemoveFieldsForUnloadedDocument();
				return;
			}

			// We should never reach this point...
			throw new ArgumentException("The \"libraryItem\" parameter is not of a type that ItemInfoDialogBox can deal with.");
		}

		/// <summary>
		/// <para>Puts as many fields as possible on the screen for the given document.</para>
		/// </summary>
		private void FillFieldsForValidDocument(DocumentLibraryItem docItem)
		{
			AuthorTextBox.Text = docItem.Author;
			PublisherRun.Text = docItem.ContentRecord.Metadata.Publisher;
			LoanRemainingDaysTextBox.Text = docItem.GetLoanExpirationTime(shortForm: false);

			// The expiry date is only filled in for loaned items; otherwise the text box keeps its
			// XAML default.
			if (docItem.LoanExpirationDate != null)
			{
				var expiresOn = docItem.LoanExpirationDate.Value;
				LoanExpirationDateTextBox.Text = string.Format(App.GetString("ExpirationDateMask"),
					AppSettings.ConvertDateTimeToFormattedString(expiresOn));
			}

			if (docItem.ContentRecord.LastRead != null)
			{
				LastReadDateTextBox.Text = AppSettings.ConvertDateTimeToFormattedString(
					docItem.ContentRecord.LastRead.Date.ToLocalTime());

				long pageNumber;
				// A last-read record whose page number is not numeric stops the dialog from being
				// built, rather than showing a blank position.
				if (!long.TryParse(docItem.ContentRecord.LastRead.LastPageNumber, out pageNumber))
				{
					throw new InvalidDataException("Somehow we saved a last page number that cannot be parsed as a number.");
				}
				// LastPageNumber is stored zero-based, so a saved value of 0 shows as page 1; the
				// percentage below uses this adjusted number too.
				pageNumber++;       // Display page numbers starting at 1, not 0
				ItemPositionRun.Text = string.Format(App.GetString("NowReadingPositionMask"),
					pageNumber.ToString(), docItem.ContentRecord.PrivateData.PageCount.ToString());

				// Worked example: stored page 49 becomes 50, and with 200 pages this gives (50 /
				// 200) * 100 = 25. The cast truncates toward zero, so 199 of 200 shows 99, and the
				// last page shows 100. A PageCount of 0 gives infinity or NaN before the cast
				// rather than an exception.
				long percentage = (long)(((double)pageNumber / (double)docItem.ContentRecord.PrivateData.PageCount) * 100);
				ItemPercentageRun.Text = string.Format(App.GetString("PercentageMask"), percentage);
			}
		}

		/// <summary>
		/// Removes as many fields as possible from the UI for an UnloadedDocumentLibraryItem.
		/// </summary>
		private void RemoveFieldsForUnloadedDocument()
		{
			// Hiding the outer TextBlocks also hides their Runs, so publisher, position and
			// percentage vanish together.
			PublisherTextBox.Visibility = Visibility.Collapsed;
			LastReadDateLabel.Visibility = Visibility.Collapsed;
			LastReadDateTextBox.Visibility = Visibility.Collapsed;
			LocationLabel.Visibility = Visibility.Collapsed;
			ItemPercentageTextBox.Visibility = Visibility.Collapsed;
		}

		private void OnReadClick(object sender, RoutedEventArgs e)
		{
			// The dialog closes before the book opens, so the reader is not shown under a
			// still-open dialog.
			Close();
			m_libraryPage.OpenBook(m_libraryItem);
		}

		private void OnReturnClick(object sender, RoutedEventArgs e)
		{
			var confirmation = new ConfirmationDialogBox(ConfirmationDialogs.Return) {Owner = Owner};
			var confirmedReturn = confirmation.ShowDialog();
			// ShowDialog returns a nullable bool; a closed or cancelled confirmation (null or
			// false) leaves the item untouched.
			if ((confirmedReturn != true) || (confirmedReturn.Value == false))
			{
				return;		// The user did not confirm intentions to return the book.
			}

			Close();

			// The Return button is only visible when LoanExpirationDate has a value; this cast
			// assumes such an item is a DocumentLibraryItem.
			var docItem = m_libraryItem as DocumentLibraryItem;
			using (var loanReturner = new LoanReturner(docItem.ContentRecord.PrivateData.LoanId))
			{
				if (loanReturner.ReturnLoan())
				{
					App.DisplaySimpleMessage("LoanedBookMessageTitle", "LoanedBookSuccessfullyReturned");
					// The local copy is deleted only after the loan was returned successfully; on
					// failure the book stays in the library.
					m_viewModel.DeleteBook(m_libraryItem);
				}
				else
				{
					App.DisplaySimpleMessage("LoanedBookMessageTitle", "FailedToReturnLoanedBook");
				}
			}
		}

		private void OnDeleteClick(object sender, RoutedEventArgs e)
		{
			var confirmation = new ConfirmationDialogBox(ConfirmationDialogs.Delete) {Owner = Owner};
			var confirmedDelete = confirmation.ShowDialog();
			if ((confirmedDelete != true) || (confirmedDelete.Value == false))
			{
				return;		// The user did not confirm intentions to delete the book.
			}

			Close();
			m_viewModel.DeleteBook(m_libraryItem);
		}
	}
}
