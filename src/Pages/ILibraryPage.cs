using System.Windows;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// What the library screen exposes to the code that manages it, such as ordering, opening books
    /// and command routing.
    /// </summary>
    public interface ILibraryPage
    {
        #region Properties

        /// <summary>
        /// The window containing this page.
        /// </summary>
        Window ContainingWindow { get; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Closes the now reading panel.
        /// </summary>
        void CloseNowReadingPanel();

        /// <summary>
        /// Called from the library page manager when the delete mode is exited.
        /// </summary>
        void ExitDeleteMode();

        /// <summary>
        /// Updates the book order.
        /// </summary>
        /// <param name="oldOrder">The old book order.</param>
        /// <param name="newOrder">The new book order.</param>
        /// <param name="updateOrderComboBox">true to update the order combo box after updating book order in the library page, otherwise false.</param>
        void UpdateBookOrder(DocumentLibraryOrder oldOrder, DocumentLibraryOrder newOrder, bool updateOrderComboBox);

        /// <summary>
        /// Return the Selected ListbBoxItem in the book browser list.
        /// </summary>
        /// <returns>The selected DocumentListBoxItem.</returns>
        DocumentListBoxItem GetSelectedItem();

        /// <summary>
        /// Indicates if the library page should process the OpenAscmFile command.
        /// </summary>
        /// <returns>true if the library page should process open file command, otherwise false.</returns>
        bool ShouldProcessOpenAscmFileCommand();

        /// <summary>
        /// Indicates if the library page should process the AddBook command.
        /// </summary>
        /// <returns>true if the library page should process add book command, otherwise false.</returns>
        bool ShouldProcessAddBookCommand();

        /// <summary>
        /// Indicates if the library page should process the DeleteBook command.
        /// </summary>
        /// <returns>true if the library page should process delete book command, otherwise false.</returns>
        bool ShouldProcessDeleteBookCommand();

        /// <summary>
        /// Indicates if the library page should process the ShowItemInfo command.
        /// </summary>
        /// <returns>true if the library page should process show item info command, otherwise false.</returns>
        bool ShouldProcessShowItemInfoCommand();

        /// <summary>
        /// Opens the specified book.
        /// </summary>
        /// <param name="libraryItem">The book to open.</param>
        void OpenBook(LibraryItem libraryItem);

        /// <summary>
        /// Displays or hides the no now reading books textbox.
        /// </summary>
        /// <param name="displayTextbox">Indicates whether the text box should be displayed.</param>
        void ResetNoNowReadingBookTextbox(bool displayTextbox);
        
        #endregion
    }
}
