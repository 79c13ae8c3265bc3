using System.Windows;
using System.Windows.Controls;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// A left panel whose content is a StackPanel; activating it shows the content and puts its
    /// title, a string resource, in the shared title text block.
    /// </summary>
    public class StackPanelLeftPanelItem : LeftPanelItem
    {
        private readonly StackPanel m_panelContent;
        private readonly TextBlock m_titleTextBlock;
        private readonly string m_titleKey;

        public StackPanelLeftPanelItem(StackPanel panelContent, TextBlock titleTextBlock, string titleKey)
        {
            m_panelContent = panelContent;
            m_titleTextBlock = titleTextBlock;
            m_titleKey = titleKey;
        }

        public override void Activate()
        {
            m_titleTextBlock.Text = App.GetString(m_titleKey);
            m_panelContent.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The title is left as it is; the next activated item replaces it.
        /// </summary>
        public override void Deactivate()
        {
            m_panelContent.Visibility = Visibility.Collapsed;
        }
    }
}
