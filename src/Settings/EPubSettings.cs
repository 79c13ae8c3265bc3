/*
 * Applies ePub reader setting changes. Most overrides store the new value in the shared
 * UserSettings singleton and then refresh the view. Alignment, font, line spacing and theme
 * refresh by regenerating the CSS file, while font size and margin reload the whole document.
 * Theme changes and resets leave the page colors alone while night mode is on. Zoom mode changes
 * throw, and the settings dialog is built as an EPubSettingsDialogBox bound to this instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Settings
{
	public class EPubSettings : DocumentSettings
	{
		public EPubSettings(ReaderViewModel readerViewModel, IDocumentPage documentPage) : base(readerViewModel, documentPage) { }

		public override void ChangeJustifiedTextMode(TextAlignment textAlignment)
		{
			UserSettings.Instance.TextAlignmentSetting.Setting = textAlignment;
			RegenerateCssFile();
		}

		public override void ChangeFont(string fontFamilyName)
		{
			UserSettings.Instance.FontFamilySetting.Setting = fontFamilyName;
			RegenerateCssFile();
		}

		public override void ChangeFontSize(int newFontSize)
		{
			UserSettings.Instance.FontSizeSetting.Setting = newFontSize;
			// Font size takes effect through a full document reload, not a CSS rebuild.
			ReloadDocument();
		}

		public override void ChangeMarginSize(int newMarginSize)
		{
			UserSettings.Instance.MarginSizeSetting.Setting = newMarginSize;
			// MarginSize is read after the setting is stored, so the image container gets the new
			// margin before the reload.
			DocumentPage.ChangeImageContainerMargin(UserSettings.Instance.MarginSizeSetting.MarginSize);
			ReloadDocument();
		}

		public override void ChangeLineSpacing(int newLineSpacing)
		{
			UserSettings.Instance.LineSpacingSetting.Setting = newLineSpacing;
			RegenerateCssFile();
		}

		public override void ShouldShowPageNumbersInMargin(bool shouldShow)
		{
			UserSettings.Instance.PageNumbersInMarginSetting.Setting = shouldShow;
			ReaderViewModel.ShowPageNumbers(shouldShow);
		}

		public override void ChangeTheme(ColorTheme colorTheme)
		{
			UserSettings.Instance.ThemeSetting.Setting = colorTheme.Name;
			UserSettings.Instance.ForegroundColorSetting.Setting = colorTheme.ForegroundColorString;
			UserSettings.Instance.BackgroundColorSetting.Setting = colorTheme.BackgroundColorString;

			// With night mode on, the theme is only stored: the page background, scroll viewer
			// brush and CSS keep their night colors.
			if (!UserSettings.Instance.NightModeSetting.Setting)
			{
				DocumentPage.ChangeBackgroundColor(colorTheme.BackgroundColor);
				DocumentPage.SetScrollViewerBackground(new System.Windows.Media.SolidColorBrush(colorTheme.BackgroundColor));
				RegenerateCssFile();
			}
		}

		public override void ResetAdvancedSettings()
		{
			UserSettings.Instance.TextAlignmentSetting.ResetToDefault();
			UserSettings.Instance.LineSpacingSetting.ResetToDefault();
			UserSettings.Instance.FontFamilySetting.ResetToDefault();

			// Theme and colors are reset only outside night mode, but the CSS is regenerated
			// either way so the default alignment, spacing and font apply.
			if (!UserSettings.Instance.NightModeSetting.Setting)
			{
				UserSettings.Instance.ThemeSetting.ResetToDefault();
				UserSettings.Instance.ForegroundColorSetting.ResetToDefault();
				UserSettings.Instance.BackgroundColorSetting.ResetToDefault();

				DocumentPage.ChangeBackgroundColor(ThemeSetting.DefaultTheme.BackgroundColor);
				DocumentPage.SetScrollViewerBackground(new System.Windows.Media.SolidColorBrush(ThemeSetting.DefaultTheme.BackgroundColor));
			}

			RegenerateCssFile();
		}

		public override void SwitchZoomMode(ZoomModes zoomMode)
		{
			// This always throws, since ePub documents have no zoom modes.
			throw new InvalidOperationException("SwitchZoomMode() should not be called for an ePub document.");
		}

		protected override SettingsDialogBox CreateSettingsDialog(DocumentPage documentPage)
		{
			return new EPubSettingsDialogBox(this, documentPage);
		}
	}
}
