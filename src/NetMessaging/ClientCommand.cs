/*
 * Base for commands that carry server messages to the library page; Execute posts the subclass's
 * ExecuteUITask to a WPF dispatcher so the work runs on that dispatcher's thread rather than the
 * caller's.
 */
using System;
using System.Windows.Threading;

using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.NetMessaging
{
    /// <summary>
    /// Class used to execute queued messages from the server.
    /// </summary>
    public abstract class ClientCommand
    {
        public abstract ClientCommandType Type { get; }

        private readonly LibraryPage m_libraryPage;
        
        #region Functions To Be Executed In The User Interface Thread
        protected abstract void ExecuteUITask();
        #endregion

        #region Constructor
        protected ClientCommand(LibraryPage libraryPage) { m_libraryPage = libraryPage; }
        #endregion

        #region Static Function to Create Commands
        /// <summary>
        /// Every message becomes an UpdateLinkCommand, whatever it contains.
        /// </summary>
        public static ClientCommand CreateCommand(ServerMessage message, LibraryPage libraryPage) { return new UpdateLinkCommand(message, libraryPage); }
        #endregion

        #region Function to Queue Command
        public void Execute(Dispatcher dispatcher)
        {
            // BeginInvoke only queues the call, so Execute returns before ExecuteUITask runs.
            dispatcher.BeginInvoke(new Action(ExecuteUITask));
        }
        #endregion

        #region Properties
        protected LibraryPage LibraryPage { get { return (m_libraryPage); } }
        #endregion
    }
}
