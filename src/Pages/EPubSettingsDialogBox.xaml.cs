/*
 * Settings dialog for EPUB reading. The constructor fills the theme list and preselects the saved
 * theme, font, alignment and checkbox states from UserSettings. Each control's handler passes the
 * change to m_documentSettings and then saves UserSettings. Three one-shot flags swallow the
 * SelectionChanged events that the constructor's own preselection raises, so opening the dialog
 * does not reapply or resave settings. The stepped settings (font size, margin, line spacing)
 * re-check their +/- buttons after every change, and the advanced section is opened or closed by
 * animating the window height, with its state kept in PersistentSettings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

using TextAlignment = Fennovan.JalsaVel.Settings.TextAlignment;

namespace Fennovan.JalsaVel.Pages
{
    public partial class EPubSettingsDialogBox : SettingsDialogBox
    {
        /// <summary>
        /// The two window heights switched between when the advanced settings section is opened or
        /// closed.
        /// </summary>
        private const double c_heightWithAdvancedSettings = 465;
        private const double c_heightWithoutAdvancedSettings = 305;
        /// <summary>
        /// Milliseconds; passed as the millisecond part of a TimeSpan for the height animation.
        /// </summary>
        private const int c_animationDuration = 300;

        /// <summary>
        /// Each flag is set before a selection is made in code, so the next SelectionChanged for
        /// that control returns without applying or saving anything, and the handler then clears
        /// the flag. OnNightModeClick also sets the theme flag.
        /// </summary>
        private bool m_temporarilyDisableThemeChanges;
        private bool m_temporarilyDisableFontChanges;
        private bool m_temporarilyDisableAlignmentChanges;

        public EPubSettingsDialogBox(DocumentSettings documentSettings, DocumentPage documentPage)
            : base(documentSettings, documentPage)
        {
            InitializeComponent();

            // Adds each known theme and records the index of the one whose name matches the saved
            // theme; if none matches, themeIndex stays null and no theme is preselected.
            int? themeIndex = null;
            foreach( ColorTheme theme in ThemeSetting.ExistingThemes )
            {
                ThemeComboBox.Items.Add( theme );
                if( theme.Name == UserSettings.Instance.ThemeSetting.Setting )
                {
                    m_temporarilyDisableThemeChanges = true;
                    themeIndex = ThemeComboBox.Items.Count - 1;
                }
            }

            int? fontFamilyIndex = null;
            int itemIndex = 0;
            // FontFamilyList already holds its items at this point, so this loop only searches for
            // the index of the saved font name; if several match, the last one wins.
            foreach (IFont font in FontFamilyList.Items)
            {
                if (font.Name == UserSettings.Instance.FontFamilySetting.Setting)
                {
                    m_temporarilyDisableFontChanges = true;
                    fontFamilyIndex = itemIndex;
                }

                ++itemIndex;
            }

            // The checkbox and Height are only changed when advanced settings were left active.
            if (PersistentSettings.Instance.AdvancedSettingsActive)
            {
                AdvancedSettingsCheckBox.IsChecked = true;
                Height = c_heightWithAdvancedSettings;
            }

            NightModeCheckBox.IsChecked = UserSettings.Instance.NightModeSetting.Setting;
            // IsChecked was just assigned a non-null bool, so reading .Value cannot throw here.
            if (NightModeCheckBox.IsChecked.Value)
            {
                ThemeComboBox.Visibility = Visibility.Hidden;
                NoThemeTextBox.Visibility = Visibility.Visible;
            }

            PageNumbersCheckBox.IsChecked = UserSettings.Instance.PageNumbersInMarginSetting.Setting;

            // Looks up the saved alignment in the table. For example, Justify (the fifth entry)
            // maps to item 2. Right or Center give -1, which leaves the combo unselected and the
            // suppression flag unset.
            int alignmentIndex = s_textAlignmentToComboBoxItem[(int)UserSettings.Instance.TextAlignmentSetting.Setting];
            if (alignmentIndex >= 0)
            {
                m_temporarilyDisableAlignmentChanges = true;
                AlignmentComboBox.SelectedIndex = alignmentIndex;
            }

            // The selections are made only after their flags are set, because setting
            // SelectedIndex raises SelectionChanged, which checks the flag.
            if (themeIndex != null)
            {
                ThemeComboBox.SelectedIndex = themeIndex.Value;
            }

            if (fontFamilyIndex != null)
            {
                FontFamilyList.SelectedIndex = fontFamilyIndex.Value;
            }

            // Sets the +/- buttons for each stepped setting to match the value it currently holds.
            DisableSettingButtons(UserSettings.Instance.FontSizeSetting, DecreaseFontSize, IncreaseFontSize);
            DisableSettingButtons(UserSettings.Instance.MarginSizeSetting, DecreaseMarginSize, IncreaseMarginSize);
            DisableSettingButtons(UserSettings.Instance.LineSpacingSetting, DecreaseLineSpacing, IncreaseLineSpacing);
        }

        private void OnAdvancedSettingsClick(object sender, RoutedEventArgs e)
        {
            // A null IsChecked (the indeterminate state) is ignored.
            if (AdvancedSettingsCheckBox.IsChecked == null)
            {
                return;
            }

            // From is set explicitly, so the animation always starts at the opposite constant
            // rather than at the current height. Once finished, the animation keeps holding Height
            // at its end value.
            var heightAnimation = new DoubleAnimation();
            heightAnimation.To = AdvancedSettingsCheckBox.IsChecked.Value ? c_heightWithAdvancedSettings : c_heightWithoutAdvancedSettings;
            heightAnimation.From = AdvancedSettingsCheckBox.IsChecked.Value ? c_heightWithoutAdvancedSettings : c_heightWithAdvancedSettings;
            heightAnimation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, c_animationDuration));
            BeginAnimation(HeightProperty, heightAnimation);

            // The advanced settings state is kept in PersistentSettings, so the constructor can
            // restore it the next time the dialog opens.
            PersistentSettings.Instance.AdvancedSettingsActive = AdvancedSettingsCheckBox.IsChecked.Value;
            if (!AdvancedSettingsCheckBox.IsChecked.Value)
            {
                // These index changes are not flagged. Any selection that actually changes runs
                // its handler, which applies and saves that item before ResetAdvancedSettings
                // runs.
                FontFamilyList.SelectedIndex = 0; //This should be the default font, which is currently used
                ThemeComboBox.SelectedIndex = 0; //Default
                AlignmentComboBox.SelectedIndex = 0; //Default
                m_documentSettings.ResetAdvancedSettings();
                UserSettings.Instance.Save();
            }
        }

        private void OnNightModeClick(object sender, RoutedEventArgs e)
        {
            if (NightModeCheckBox.IsChecked != null)
            {
                // With night mode on, the theme picker is hidden. A theme other than the default
                // is switched back through ChangeTheme, and the flag keeps the resulting move to
                // item 0 from applying a theme a second time.
                if (NightModeCheckBox.IsChecked.Value)
                {
                    ThemeComboBox.Visibility = Visibility.Hidden;
                    NoThemeTextBox.Visibility = Visibility.Visible;

                    if (UserSettings.Instance.ThemeSetting.Setting != ThemeSetting.DefaultTheme.Name)
                    {
                        m_documentSettings.ChangeTheme( ThemeSetting.DefaultTheme );
                        m_temporarilyDisableThemeChanges = true;
                        ThemeComboBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    NoThemeTextBox.Visibility = Visibility.Hidden;
                    ThemeComboBox.Visibility = Visibility.Visible;
                }
            }

            // Called even when IsChecked is null, passing the nullable value straight through.
            ChangeNightMode( NightModeCheckBox.IsChecked );

            UserSettings.Instance.Save();
        }


        private void OnIncreaseFontSizeClick(object sender, RoutedEventArgs e)
        {
            // Font size moves by FontSizeZoomManager.FontSizeDelta. The buttons are then
            // re-checked from the stored setting, not from newValue.
            int newValue = UserSettings.Instance.FontSizeSetting.Setting + FontSizeZoomManager.FontSizeDelta;
            m_documentSettings.ChangeFontSize(newValue);
            UserSettings.Instance.Save();
            DisableSettingButtons(UserSettings.Instance.FontSizeSetting, DecreaseFontSize, IncreaseFontSize);
        }

        private void OnDecreaseFontSizeClick(object sender, RoutedEventArgs e)
        {
            int newValue = UserSettings.Instance.FontSizeSetting.Setting - FontSizeZoomManager.FontSizeDelta;
            m_documentSettings.ChangeFontSize(newValue);
            UserSettings.Instance.Save();
            DisableSettingButtons(UserSettings.Instance.FontSizeSetting, DecreaseFontSize, IncreaseFontSize);
        }


        private void OnIncreaseMarginSizeClick(object sender, RoutedEventArgs e)
        {
            // Margin moves one step at a time. For example, a margin setting of 3 passes 4 to
            // ChangeMarginSize, and then the limits are re-checked.
            int newValue = UserSettings.Instance.MarginSizeSetting.Setting + 1;
            m_documentSettings.ChangeMarginSize( newValue );
            UserSettings.Instance.Save();
            DisableSettingButtons(UserSettings.Instance.MarginSizeSetting, DecreaseMarginSize, IncreaseMarginSize);
        }

        private void OnDecreaseMarginSizeClick(object sender, RoutedEventArgs e)
        {
            int newValue = UserSettings.Instance.MarginSizeSetting.Setting - 1;
            m_documentSettings.ChangeMarginSize( newValue );
            UserSettings.Instance.Save();
            DisableSettingButtons(UserSettings.Instance.MarginSizeSetting, DecreaseMarginSize, IncreaseMarginSize);
        }


        private void OnPageNumbersClick(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) checkbox state is ignored.
            if( PageNumbersCheckBox.IsChecked == null )
            {
                return;
            }

            m_documentSettings.ShouldShowPageNumbersInMargin(PageNumbersCheckBox.IsChecked.Value);
            UserSettings.Instance.Save();
        }


        private void OnIncreaseLineSpacingClick(object sender, RoutedEventArgs e)
        {
            // Line spacing moves one step at a time; the buttons are re-checked after the change.
            int newValue = UserSettings.Instance.LineSpacingSetting.Setting + 1;
            m_documentSettings.ChangeLineSpacing( newValue );
            UserSettings.Instance.Save();
            DisableSettingButtons(UserSettings.Instance.LineSpacingSetting, DecreaseLineSpacing, IncreaseLineSpacing);
        }

        private void OnDecreaseLineSpacingClick(object sender, RoutedEventArgs e)
        {
            int newValue = UserSettings.Instance.LineSpacingSetting.Setting - 1;
            m_documentSettings.ChangeLineSpacing( newValue );
            UserSettings.Instance.Save();
            DisableSettingButtons(UserSettings.Instance.LineSpacingSetting, DecreaseLineSpacing, IncreaseLineSpacing);
        }


        /// <summary>
        /// Maps a combo item index to an alignment (0 to Default, 1 to Left, 2 to Justify). This
        /// table must follow the combo's item order and stay the inverse of
        /// s_textAlignmentToComboBoxItem.
        /// </summary>
        private static readonly TextAlignment[] s_comboBoxItemToTextAlignment = new[]
                                                                                {
                                                                                    TextAlignment.Default,
                                                                                    TextAlignment.Left,
                                                                                    TextAlignment.Justify,
                                                                                };

        /// <summary>
        /// Indexed by the TextAlignment value cast to int; -1 marks alignments that have no combo
        /// item. The table must cover every enum value that can be saved, or the constructor's
        /// lookup throws IndexOutOfRangeException.
        /// </summary>
        private static readonly int[] s_textAlignmentToComboBoxItem = new[]
                                                                      {
                                                                          0, // default -> combobox item 0
                                                                          -1, // right
                                                                          1, // left -> combobox item 1
                                                                          -1, // center
                                                                          2, // justify -> combobox item 2
                                                                      };

        private void OnAlignmentSelected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Swallows the one event raised by the constructor's preselection.
            if (m_temporarilyDisableAlignmentChanges)
            {
                m_temporarilyDisableAlignmentChanges = false;
                return;
            }

            // Maps the selected item back to a TextAlignment through the table, then saves.
            m_documentSettings.ChangeJustifiedTextMode( s_comboBoxItemToTextAlignment[AlignmentComboBox.SelectedIndex] );
            UserSettings.Instance.Save();
        }

        private void OnFontFamilySelected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Swallows the one event raised by the constructor's preselection.
            if (m_temporarilyDisableFontChanges)
            {
                m_temporarilyDisableFontChanges = false;
                return;
            }

            // Items that are not IFont are ignored, and the font is applied and stored by its
            // name.
            var font = FontFamilyList.SelectedItem as IFont;
            if (font != null)
            {
                m_documentSettings.ChangeFont(font.Name);
                UserSettings.Instance.Save();
            }
        }

        private void OnThemeSelected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Swallows the event raised by the constructor's preselection or by OnNightModeClick's
            // reset.
            if (m_temporarilyDisableThemeChanges)
            {
                m_temporarilyDisableThemeChanges = false;
                return;
            }

            var theme = ThemeComboBox.SelectedItem as ColorTheme;
            if (theme == null)
            {
                return;
            }

            m_documentSettings.ChangeTheme( theme );
            UserSettings.Instance.Save();
        }

        /// <summary>
        /// Both buttons are re-enabled first, so values changed since the dialog last looked do not
        /// leave a button stuck off. Then only the button at its limit is disabled; for example, at
        /// the maximum only increase is turned off.
        /// </summary>
        private void DisableSettingButtons(IndividualRangeSetting rangeSetting, Button decreaseButton, Button increaseButton)
        {
            increaseButton.IsEnabled = true; //These should be used when exiting the settings dialog and then going back into settings 
            decreaseButton.IsEnabled = true; 

            if (rangeSetting.IsSettingAtMax) //Checks to see if setting is at specific max/min
            {
                increaseButton.IsEnabled = false;
            }
            else if (rangeSetting.IsSettingAtMin)
            {
                decreaseButton.IsEnabled = false;
            }
        }
    }
}
