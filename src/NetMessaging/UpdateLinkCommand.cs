/*
 * A client command that, when run on the UI, shows a modal dialog owned by the library page's
 * parent window. The dialog shows the server message's description and installer URL.
 */
using Fennovan.JalsaVel.Pages;


namespace Fennovan.JalsaVel.NetMessaging
{
    public class UpdateLinkCommand : ClientCommand
    {
        private readonly string m_message;
        private readonly string m_link;


        public override ClientCommandType Type
        {
            get { return ClientCommandType.UpdateLink; }
        }

        
        
        public UpdateLinkCommand(ServerMessage message, LibraryPage libraryPage) : base(libraryPage)
        {
            m_message = message.Description;
            m_link = message.InstallerUrl;
        }


        protected override void ExecuteUITask()
        {
            UpdateAvailableDialogBox dlgBox = new UpdateAvailableDialogBox(m_message, m_link);
            // The cast assumes the page's parent is a Window; any other parent throws
            // InvalidCastException.
            dlgBox.Owner = (System.Windows.Window)LibraryPage.Parent;
            dlgBox.ShowDialog();
        }
    }
}
