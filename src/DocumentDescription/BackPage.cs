/*
 * Snapshot of the manager's current location and 1-based page, taken at construction. The page
 * number labels the back button, and Dispose releases the held location.
 */
using System;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
	public class BackPage : IDisposable
	{
		private readonly Location m_location;
		private readonly int m_pageNumber;

		public Location Location
		{
			get { return m_location; }
		}

		public int PageNumber
		{
			get { return m_pageNumber; }
		}

		public BackPage(DocumentPageManager documentPageManager)
		{
			m_location = documentPageManager.CurrentLocation;
			m_pageNumber = documentPageManager.CurrentHumanReadablePage;
		}

		public void Dispose()
		{
			m_location.Dispose();
		}
	}
}
