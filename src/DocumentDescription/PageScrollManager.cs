/*
 * Turns scroll input on a reading page into either scrolling within the current screen or moving
 * to the next or previous screen. At the top or bottom edge, two timers gate screen changes. The
 * wait timer makes the user pause at the edge before another scroll turns the screen. The pause
 * timer swallows input briefly after a turn so that one gesture does not turn several screens.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;
namespace Fennovan.JalsaVel.DocumentDescription
{
	public class PageScrollManager
	{
		/// <summary>
		/// Both intervals are in milliseconds, and each Elapsed handler disables its own timer, so
		/// each start acts as a single shot.
		/// </summary>
		private const double c_scrollWait = 500.0;

		private const double c_scrollPause = 250.0;

		private Timer m_scrollWaitTimer = null;

		private Timer m_scrollPauseTimer = null;

		/// <summary>
		/// Offset seen on the previous downward event, used to tell whether the view has only just
		/// reached the bottom.
		/// </summary>
		private double m_lastScrollDownOffset = 0.0;

		/// <summary>
		/// Starts above any top offset, so the first upward event at offset 0 counts as newly
		/// arriving at the top.
		/// </summary>
		private double m_lastScrollUpOffset = 1.0;

		public PageScrollManager()
		{
			m_scrollWaitTimer = new Timer(c_scrollWait);
			m_scrollWaitTimer.Elapsed += OnScrollWaitElapsed;
			m_scrollPauseTimer = new Timer(c_scrollPause);
			m_scrollPauseTimer.Elapsed += OnScrollPauseElapsed;
		}

		private void OnScrollWaitElapsed(object source, ElapsedEventArgs e)
		{
			m_scrollWaitTimer.Enabled = false;
		}

		private void OnScrollPauseElapsed(object source, ElapsedEventArgs e)
		{
			m_scrollPauseTimer.Enabled = false;
		}

		/// <summary>
		/// Without a horizontal scrollbar, left and right turn the screen; otherwise they scroll by
		/// one line.
		/// </summary>
		public void ProcessHorizontalScrolling(ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollLeft)
		{
			if (documentPage.ScrollViewerControl.ComputedHorizontalScrollBarVisibility != Visibility.Visible)
			{
				if (isScrollLeft)
				{
					readerViewModel.PreviousScreen.Execute(null);
				}
				else
				{
					readerViewModel.NextScreen.Execute(null);
				}
			}
			else if (isScrollLeft)
			{
				documentPage.ScrollViewerControl.LineLeft();
			}
			else
			{
				documentPage.ScrollViewerControl.LineRight();
			}
		}

		public void ProcessMouseWheelScrolling(ReaderViewModel readerViewModel, IDocumentPage documentPage, MouseWheelEventArgs e)
		{
			ProcessContinuousScrolling(readerViewModel, documentPage, new MouseWheelScrollEventHandler(e));
		}

		public void ProcessKeyboardScrolling(ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollDown)
		{
			ProcessContinuousScrolling(readerViewModel, documentPage, new KeyboardScrollEventHandler(isScrollDown));
		}

		public void ProcessScrollButtonPress(ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollDown)
		{
			ProcessContinuousScrolling(readerViewModel, documentPage, new ScrollButtonScrollEventHandler(isScrollDown));
		}

		/// <summary>
		/// Wheel, keyboard and button input share this logic and differ only in the handler's
		/// direction, how it scrolls and whether it can mark the event handled.
		/// </summary>
		private void ProcessContinuousScrolling(ReaderViewModel readerViewModel, IDocumentPage documentPage, ScrollEventHandler eventHandler)
		{
			// When the whole screen fits vertically, every scroll turns the screen at once, with
			// no timers involved.
			if (documentPage.ScrollViewerControl.ComputedVerticalScrollBarVisibility != Visibility.Visible)
			{
				if (eventHandler.IsScrollDown)
				{
					readerViewModel.NextScreen.Execute(null);
				}
				else
				{
					readerViewModel.PreviousScreen.Execute(null);
				}
				eventHandler.MarkEventAsHandled();
				return;
			}
			// Input is swallowed during the 250 ms after a screen turn.
			if (m_scrollPauseTimer.Enabled)
			{
				eventHandler.MarkEventAsHandled();
				return;
			}
			if (eventHandler.IsScrollDown)
			{
				double bottomOffset = documentPage.ScrollViewerControl.ExtentHeight - documentPage.ScrollViewerControl.ViewportHeight;
				if (documentPage.ScrollViewerControl.VerticalOffset >= bottomOffset)
				{
					// Having just arrived at the bottom only starts the wait. For example,
					// reaching offset 300 from 280 arms the timer, and a further event within 500
					// ms just scrolls in place.
					if (documentPage.ScrollViewerControl.VerticalOffset > m_lastScrollDownOffset)
					{
						m_scrollWaitTimer.Enabled = true;
					}
					else if (!m_scrollWaitTimer.Enabled)
					{
						// Reached by staying at the bottom until the wait has expired. Resetting
						// the stored offset to 0 makes the next arrival at the bottom arm the wait
						// again.
						readerViewModel.NextScreen.Execute(null);
						eventHandler.MarkEventAsHandled();
						m_lastScrollDownOffset = 0.0;
						m_scrollPauseTimer.Enabled = true;
						return;
					}
				}
				m_lastScrollDownOffset = documentPage.ScrollViewerControl.VerticalOffset;
				eventHandler.ScrollDown(documentPage.ScrollViewerControl);
			}
			else
			{
				if (documentPage.ScrollViewerControl.VerticalOffset <= 0.0)
				{
					// Mirror of the downward case: arriving at 0 from a higher offset arms the
					// wait, and a later event at the top after the wait turns back a screen.
					if (documentPage.ScrollViewerControl.VerticalOffset < m_lastScrollUpOffset)
					{
						m_scrollWaitTimer.Enabled = true;
					}
					else if (!m_scrollWaitTimer.Enabled)
					{
						readerViewModel.PreviousScreen.Execute(null);
						eventHandler.MarkEventAsHandled();
						// Reset to 1.0 so the next arrival at offset 0 counts as new.
						m_lastScrollUpOffset = 1.0;
						m_scrollPauseTimer.Enabled = true;
						return;
					}
				}
				m_lastScrollUpOffset = documentPage.ScrollViewerControl.VerticalOffset;
				eventHandler.ScrollUp(documentPage.ScrollViewerControl);
			}
		}
	}
}
