using System.Windows;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Makes a new authorization dialog each time the dialog controller shows one, owned by the
    /// given window.
    /// </summary>
    public abstract class AuthorizationDialogBoxFactory
    {
        private readonly Window m_ownerWindow;

        public Window OwnerWindow
        {
            get { return m_ownerWindow; }
        }

        protected AuthorizationDialogBoxFactory(Window ownerWindow)
        {
            m_ownerWindow = ownerWindow;
        }

        public abstract AuthorizationDialogBox CreateNewInstance();
    }
}
