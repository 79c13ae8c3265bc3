/*
 * Library page mode for ordinary browsing. The item list is selectable, and every command and
 * click query answers true unconditionally, so the page may process all of them. The class keeps
 * no state of its own beyond what the base LibraryPageMode holds for the page passed in.
 */
namespace Fennovan.JalsaVel.Reader
{
    using Fennovan.JalsaVel.Pages;

    public class NormalLibraryPageMode : LibraryPageMode
    {
        public override bool IsItemListSelectable
        {
            get
            {
                // Selection in the item list is on for as long as this mode is in use.
                return true;
            }
        }
        /// <summary>
        /// The page is passed unchanged to the base constructor.
        /// </summary>
        public NormalLibraryPageMode(ILibraryPage libraryPage)
            : base(libraryPage)
        {
        }

        /// <summary>
        /// Like every query below, this returns true without looking at the page, document or
        /// selection, so the answer never changes during the mode's life.
        /// </summary>
        public override bool ShouldProcessOpenAscmFileCommand()
        {
            return true;
        }

        public override bool ShouldProcessAddBookCommand()
        {
            return true;
        }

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
            return true;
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
            return true;
        }

        public override bool ShouldProcessOnWebView0Click()
        {
            return true;
        }

        public override bool ShouldProcessOnWebView1Click()
        {
            return true;
        }

        public override bool ShouldProcessOnImportBooksClick()
        {
            return true;
        }

        public override bool ShouldProcessOnNowReadingBookClick()
        {
            return true;
        }

        public override bool ShouldProcessOnAboutClick()
        {
            return true;
        }

        public override bool ShouldProcessOnItemRightClick()
        {
            return true;
        }
    }
}
