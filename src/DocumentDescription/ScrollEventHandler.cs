/*
 * Adapts the different scroll input sources to one interface used by PageScrollManager. The base
 * class holds only the direction and does nothing on its own. Keyboard input scrolls one line, and
 * mouse wheel input only marks the event handled. Button input neither scrolls nor marks the event
 * handled.
 */
using System.Windows.Controls;
using System.Windows.Input;
namespace Fennovan.JalsaVel.DocumentDescription
{
	internal abstract class ScrollEventHandler
	{
		private readonly bool m_isScrollDown;

		public bool IsScrollDown
		{
			get
			{
				return m_isScrollDown;
			}
		}

		public ScrollEventHandler(bool isScrollDown)
		{
			m_isScrollDown = isScrollDown;
		}

		public virtual void MarkEventAsHandled()
		{
		}

		public virtual void ScrollUp(ScrollViewer scrollViewer)
		{
		}

		public virtual void ScrollDown(ScrollViewer scrollViewer)
		{
		}
	}
	internal class KeyboardScrollEventHandler : ScrollEventHandler
	{
		public KeyboardScrollEventHandler(bool isScrollDown)
			: base(isScrollDown)
		{
		}

		public override void ScrollUp(ScrollViewer scrollViewer)
		{
			scrollViewer.LineUp();
		}

		public override void ScrollDown(ScrollViewer scrollViewer)
		{
			scrollViewer.LineDown();
		}
	}
	internal class MouseWheelScrollEventHandler : ScrollEventHandler
	{
		private readonly MouseWheelEventArgs m_eventArgs;

		/// <summary>
		/// A negative wheel delta counts as scrolling down.
		/// </summary>
		public MouseWheelScrollEventHandler(MouseWheelEventArgs e)
			: base(e.Delta < 0)
		{
			m_eventArgs = e;
		}

		public override void MarkEventAsHandled()
		{
			m_eventArgs.Handled = true;
		}
	}
	internal class ScrollButtonScrollEventHandler : ScrollEventHandler
	{
		public ScrollButtonScrollEventHandler(bool isScrollDown)
			: base(isScrollDown)
		{
		}
	}
}
