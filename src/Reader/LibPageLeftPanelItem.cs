/*
 * Stack-panel left panel item that also carries an optional OnSecondClick action, fixed at
 * construction; the three-argument constructor leaves it null.
 */
using System;
using System.Windows.Controls;

using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Reader
{
	public class LibPageLeftPanelItem : StackPanelLeftPanelItem
	{
		private readonly Action m_onSecondClick;

		public Action OnSecondClick
		{
			get { return m_onSecondClick; }
		}

		public LibPageLeftPanelItem(StackPanel panelContent, TextBlock titleTextBlock, string titleResourceKey) : this(panelContent, titleTextBlock, titleResourceKey, null)
		{
		}

		public LibPageLeftPanelItem(StackPanel panelContent, TextBlock titleTextBlock, string titleResourceKey, Action onSecondClick) : base(panelContent, titleTextBlock, titleResourceKey)
		{
			m_onSecondClick = onSecondClick;
		}
	}
}
