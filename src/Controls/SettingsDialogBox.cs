using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Base of the per-format settings dialogs; changes go through the document settings of the
    /// open book.
    /// </summary>
    public class SettingsDialogBox : ReaderDialog
    {
        protected readonly DocumentSettings m_documentSettings;
        protected readonly DocumentPage m_documentPage;

        public SettingsDialogBox(DocumentSettings documentSettings, DocumentPage documentPage)
        {
            m_documentSettings = documentSettings;
            m_documentPage = documentPage;
        }

        /// <summary>
        /// A null value, from a three-state check box, changes nothing.
        /// </summary>
        protected virtual void ChangeNightMode(bool? nightModeOn)
        {
            if (nightModeOn.HasValue)
            {
                m_documentSettings.ChangeNightMode(nightModeOn.Value);
            }
        }
    }
}
