/*
 * Makes two buttons act as a pair of mutually exclusive choices, shown by their backgrounds: the
 * button that is on gets a light gray brush and the other gets a null brush. The IsFirstButtonOn
 * setter applies both backgrounds on every assignment, including the one the constructor makes.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Fennovan.JalsaVel.Controls
{
    public class RadioButtonPair
    {
        private static readonly SolidColorBrush s_selectedBackground = Brushes.LightGray;
        /// <summary>
        /// Assigning this null to Background leaves the unselected button with no brush at all.
        /// </summary>
        private static readonly SolidColorBrush s_unselectedBackground = null;

        private readonly Button m_firstButton;
        private readonly Button m_secondButton;

        private bool m_isFirstButtonOn;
        public bool IsFirstButtonOn
        {
            get { return m_isFirstButtonOn; }
            set
            {
                m_isFirstButtonOn = value;

                if (m_isFirstButtonOn)
                {
                    m_firstButton.Background = s_selectedBackground;
                    m_secondButton.Background = s_unselectedBackground;
                }
                else
                {
                    m_firstButton.Background = s_unselectedBackground;
                    m_secondButton.Background = s_selectedBackground;                    
                }
            }
        }

        public RadioButtonPair(Button firstButton, Button secondButton, bool isFirstButtonOn)
        {
            m_firstButton = firstButton;
            m_secondButton = secondButton;

            // This goes through the property after both buttons are stored, because the setter
            // dereferences them. A null button makes this call throw.
            IsFirstButtonOn = isFirstButtonOn;
        }
    }
}
