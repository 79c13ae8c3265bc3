using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.Reader
{
	/// <summary>
	/// A mode decides which library page actions go ahead; each ShouldProcess method returns true
	/// to let the action run and may change page state first.
	/// </summary>
	public abstract class LibraryPageMode
	{
		protected readonly ILibraryPage m_libraryPage;

		public LibraryPageMode(ILibraryPage libraryPage)
		{
			m_libraryPage = libraryPage;
		}

		public abstract bool IsItemListSelectable { get; }

		public abstract bool ShouldProcessOpenAscmFileCommand();
		public abstract bool ShouldProcessAddBookCommand();
		public abstract bool ShouldProcessDeleteBookCommand();

		public abstract bool ShouldProcessShowItemInfoCommand();

		public abstract bool ShouldProcessOnViewThumbnailsClick();
		public abstract bool ShouldProcessOnViewListClick();

		public abstract bool ShouldProcessOnListDoubleClick();

		public abstract bool ShouldProcessOnToggleLibraryViewButtonClick();
		public abstract bool ShouldProcessOnDocumentOrderChanged();

		public abstract bool ShouldProcessOnLeftPanelCloseClick();
		public abstract bool ShouldProcessOnOpenNowReadingClick();
		public abstract bool ShouldProcessOnAppPreferencesClick();
		public abstract bool ShouldProcessOnImportBooksClick();
		public abstract bool ShouldProcessOnWebView0Click();
		public abstract bool ShouldProcessOnWebView1Click();
		public abstract bool ShouldProcessOnNowReadingBookClick();
		public abstract bool ShouldProcessOnAboutClick();

		public abstract bool ShouldProcessOnItemRightClick();

		/// <summary>
		/// By default, leaving any mode returns to the normal mode.
		/// </summary>
		public virtual LibraryPageMode GetNextLibraryPageMode()
		{
			return new NormalLibraryPageMode(m_libraryPage);
		}
	}

	/// <summary>
	/// In delete mode, items cannot be selected, double-click and right-click do nothing, and
	/// actions that move away from the list first leave delete mode.
	/// </summary>
	public class DeleteBooksLibraryPageMode : LibraryPageMode
	{
		public DeleteBooksLibraryPageMode(ILibraryPage libraryPage) : base(libraryPage)
		{
		}

		/// <summary>
		/// False here keeps item selection off while books are being chosen for deletion.
		/// </summary>
		public override bool IsItemListSelectable
		{
			get { return false; }
		}

		public override bool ShouldProcessOpenAscmFileCommand()
		{
			// Exit Delete Library mode to "drop" the user to page 0 of the library
			m_libraryPage.ExitDeleteMode();
			return true;
		}

		public override bool ShouldProcessAddBookCommand()
		{
			// Exit Delete Library mode to "drop" the user to page 0 of the library
			m_libraryPage.ExitDeleteMode();
			return true;
		}

		/// <summary>
		/// Deleting and viewing info stay inside delete mode, so they do not exit it.
		/// </summary>
		public override bool ShouldProcessDeleteBookCommand()
		{
			return true;
		}

		public override bool ShouldProcessShowItemInfoCommand()
		{
			return true;
		}

		public override bool ShouldProcessOnListDoubleClick()
		{
			return false;
		}

		public override bool ShouldProcessOnToggleLibraryViewButtonClick()
		{
			return true;
		}

		public override bool ShouldProcessOnViewThumbnailsClick()
		{
			return true;
		}

		public override bool ShouldProcessOnViewListClick()
		{
			return true;
		}

		public override bool ShouldProcessOnDocumentOrderChanged()
		{
			return true;
		}

		public override bool ShouldProcessOnLeftPanelCloseClick()
		{
			return true;
		}

		public override bool ShouldProcessOnOpenNowReadingClick()
		{
			return true;
		}

		public override bool ShouldProcessOnAppPreferencesClick()
		{
			// Exit Delete Library mode to "drop" the user to page 0 of the library
			m_libraryPage.ExitDeleteMode();
			return true;
		}

		public override bool ShouldProcessOnAboutClick()
		{
			// Exit Delete Library mode to "drop" the user to page 0 of the library
			m_libraryPage.ExitDeleteMode();
			return true;
		}

		public override bool ShouldProcessOnImportBooksClick()
		{
			// Exit Delete Library mode to "drop" the user to page 0 of the library
			m_libraryPage.ExitDeleteMode();
			return true;
		}

		public override bool ShouldProcessOnWebView0Click()
		{
			// Exit Delete Library mode to "drop" the user to page 0 of the library
			m_libraryPage.ExitDeleteMode();
			return true;
		}

		public override bool ShouldProcessOnWebView1Click()
		{
			// As with the other navigation actions, this leaves delete mode before the action
			// runs.
			m_libraryPage.ExitDeleteMode();
			return true;
		}

		public override bool ShouldProcessOnNowReadingBookClick()
		{
			m_libraryPage.ExitDeleteMode();
			return true;
		}

		public override bool ShouldProcessOnItemRightClick()
		{
			return false;
		}
	}
}
