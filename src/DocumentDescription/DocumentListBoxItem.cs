using System.Windows;
using System.Windows.Media;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Immutable display snapshot of a library item; loan colours are fixed at construction and do
	/// not change as time passes.
	/// </summary>
	public class DocumentListBoxItem
	{
		private static readonly string s_loanExpiredText = App.GetString("ExpiredLoanText");
		
		// Actual item visual content.
		private readonly ImageSource m_thumbnailSource;
		private readonly string m_title;
		private readonly string m_author; 
		private readonly string m_docType;

		// 'Delete' Button
		private readonly Visibility m_deleteButtonVisibility;

		// Loan info
		private readonly Visibility m_loanInfoVisibility;
		private readonly string m_loanInfoText;
		private readonly string m_loanRemainingDays;
		private readonly Brush m_loanInfoBackground;
		private readonly Brush m_loanInfoForeground;

		private readonly LibraryItem m_libraryItem;

		public ImageSource ThumbnailSource { get { return m_thumbnailSource; } }
		public string Title { get { return m_title; } }
		public string Author { get { return m_author; } }
		public string DocType { get { return m_docType; } }
		public Visibility DeleteButtonVisibility { get { return m_deleteButtonVisibility; } }
		public Visibility LoanInfoVisibility { get { return m_loanInfoVisibility; } }
		public string LoanInfoText { get { return m_loanInfoText; } }
		public string LoanRemainingDays { get { return m_loanRemainingDays; } }
		public Brush LoanInfoBackground { get { return m_loanInfoBackground; } }
		public Brush LoanInfoForeground { get { return m_loanInfoForeground; } }
		public LibraryItem LibraryItem { get { return m_libraryItem; } }

		public DocumentListBoxItem(LibraryItem libraryItem, bool showDeleteButton)
		{
			m_libraryItem = libraryItem;
			m_thumbnailSource = libraryItem.CoverImage;
			m_title = libraryItem.Name;
			m_author = libraryItem.Author;
			m_docType = libraryItem.TypeCharacteristics.TypeName;

			// Hidden rather than collapsed keeps the row layout the same with or without the
			// button.
			m_deleteButtonVisibility = showDeleteButton? Visibility.Visible : Visibility.Hidden;

			// If remaining expiration days is empty then the loan is either perpetual or not expiring within a day.
			m_loanRemainingDays = libraryItem.GetLoanExpirationTime(false);

			// If the item has a loan expiry date then we need to display the loan time.
			if (libraryItem.LoanExpirationDate != null)
			{
				m_loanInfoVisibility = Visibility.Visible;
				m_loanInfoText = libraryItem.GetLoanExpirationTime(true);
				// An expired loan draws white text on a firebrick background; a running loan uses
				// black background with gray text.
				if (libraryItem.LoanExpirationDate.Value < System.DateTime.Now)
				{
					m_loanInfoBackground = Brushes.Firebrick;
					m_loanInfoForeground = Brushes.White;
				}
				else
				{
					m_loanInfoBackground = Brushes.Black;
					m_loanInfoForeground = Brushes.Gray;
				}
			}
			else
			{
				// Without an expiry date the loan text and brushes stay null.
				m_loanInfoVisibility = Visibility.Hidden;
			}
		}
	}
}
