/*
 * Stores the on-screen rectangles covered by one link in a renderer, so that hit tests can tell
 * whether a point falls inside the link.
 */
using System;
using System.Linq;
using System.Windows;
using Fennovan.JalsaVel.Interop;
namespace Fennovan.JalsaVel.DocumentDescription
{
	public class InternalLinkInfo
	{
		private readonly Rect[] m_rectangles;

		public InternalLinkInfo(int linkIndex, Document doc, IntPtr renderer)
		{
			// Both native locations are disposed once the rectangles have been computed, so only
			// the Rect array outlives the constructor.
			using (Location start = new Location(NativeCommandExecutor.Instance.GetLinkStart(renderer, linkIndex)))
			{
				using (Location finish = new Location(NativeCommandExecutor.Instance.GetLinkEnd(renderer, linkIndex)))
				{
					m_rectangles = doc.GetRectangles(start, finish, true);
				}
			}
		}

		public bool IsPointInLink(Point point)
		{
			// A null rectangle array never matches. Otherwise any rectangle that contains the
			// point is enough.
			return m_rectangles != null && m_rectangles.Any((Rect r) => r.Contains(point));
		}
	}
}
