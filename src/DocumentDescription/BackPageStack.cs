/*
 * Holds the positions a reader can go back to after jumps. It keeps the back button showing the
 * top entry's page, or hides it when the stack is empty.
 */
using System;
using System.Collections.Generic;
using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.DocumentDescription
{
	public class BackPageStack : IDisposable
	{
		/// <summary>
		/// Push resets the count, so the seventh page turn in a row without a new jump clears the
		/// stack.
		/// </summary>
		private const int c_pageTurnsToResetStack = 6;

		private readonly IDocumentPage m_documentPage;
		private readonly Stack<BackPage> m_stack;
		private int m_pageTurnCounter;

		public BackPageStack(IDocumentPage documentPage)
		{
			m_documentPage = documentPage;
			m_stack = new Stack<BackPage>();
			m_pageTurnCounter = 0;
		}

		public void Push(BackPage backPage)
		{
			m_stack.Push(backPage);
			m_documentPage.DisplayBackButton(backPage.PageNumber);
			m_pageTurnCounter = 0;
		}

		public BackPage Pop()
		{
			if (m_stack.Count <= 0)
			{
				return null;
			}

			// The popped entry is handed to the caller, which must dispose it; entries still on
			// the stack are disposed by this class.
			BackPage returnValue = m_stack.Pop();

			if (m_stack.Count > 0)
			{
				m_documentPage.DisplayBackButton(m_stack.Peek().PageNumber);
			}
			else
			{
				m_documentPage.DisplayBackButton(null);
			}

			return returnValue;
		}

		public void RegisterPageTurn()
		{
			++m_pageTurnCounter;

			if (m_pageTurnCounter > c_pageTurnsToResetStack)
			{
				ClearBackPageStack();
				m_documentPage.DisplayBackButton(null);
			}
		}

		private void ClearBackPageStack()
		{
			foreach (BackPage page in m_stack)
			{
				page.Dispose();
			}

			m_stack.Clear();
		}

		public void Dispose()
		{
			ClearBackPageStack();
		}
	}
}
