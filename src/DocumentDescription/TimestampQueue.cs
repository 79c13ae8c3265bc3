/*
 * Keeps the last five timestamps in a fixed ring buffer and can round-trip it through a string
 * such as "10|20|0|0|0/2". The part before "/" holds the slots, and the part after it is the next
 * slot to overwrite.
 */
using System;
using System.Linq;
using System.Text;
namespace Fennovan.JalsaVel.DocumentDescription
{
	public class TimestampQueue
	{
		private const int c_queueSize = 5;

		private const string c_itemSeparator = "|";

		private const string c_halfSeparator = "/";

		private readonly long[] m_queue;

		private int m_currentIndex;

		/// <summary>
		/// A null or empty string gives five zero slots and index 0. For example, "10|20/1" fills
		/// the slots as 10, 20, 0, 0, 0 with index 1, and timestamps beyond the fifth are ignored.
		/// </summary>
		public TimestampQueue(string stringValue)
		{
			m_queue = new long[c_queueSize];
			if (string.IsNullOrEmpty(stringValue))
			{
				for (int i = 0; i < m_queue.Length; i++)
				{
					m_queue[i] = 0L;
				}
				m_currentIndex = 0;
				return;
			}
			// Empty pieces are dropped, so "10||20/1" reads as two timestamps. Any input that
			// splits into something other than two halves, such as "a/b/c", throws.
			string[] halves = stringValue.Split(new string[1]
			{
				"/"
			}, StringSplitOptions.RemoveEmptyEntries);
			if (halves.Length != 2)
			{
				throw new ArgumentException("The string passed to the constructor of TimestampQueue is not properly formatted.");
			}
			string[] timestamps = halves[0].Split(new string[1]
			{
				"|"
			}, StringSplitOptions.RemoveEmptyEntries);
			for (int j = 0; j < m_queue.Length; j++)
			{
				if (j < timestamps.Length)
				{
					long timestamp;
					if (!long.TryParse(timestamps[j], out timestamp))
					{
						throw new ArgumentException("The string passed to the constructor of TimestrampQueue contains a number that cannot be parsed.");
					}
					m_queue[j] = timestamp;
				}
				else
				{
					m_queue[j] = 0L;
				}
			}
			int index;
			if (!int.TryParse(halves[1], out index))
			{
				throw new ArgumentException("The string passed to the constructor of TimestampQueue contains an index that cannot be parsed.");
			}
			m_currentIndex = index;
		}

		/// <summary>
		/// Overwrites the oldest slot and wraps the index from 4 back to 0.
		/// </summary>
		public void EnqueueTimestamp(long timestamp)
		{
			lock (this)
			{
				m_queue[m_currentIndex] = timestamp;
				m_currentIndex++;
				if (m_currentIndex >= m_queue.Length)
				{
					m_currentIndex = 0;
				}
			}
		}

		/// <summary>
		/// A linear search over all five slots under the same lock as EnqueueTimestamp.
		/// </summary>
		public bool IsTimestrampPresent(long timestamp)
		{
			lock (this)
			{
				return m_queue.Any((long l) => l == timestamp);
			}
		}

		/// <summary>
		/// Writes all five slots, including zero ones, then "/" and the index, in the format the
		/// constructor parses.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			if (m_queue.Length <= 0)
			{
				return string.Empty;
			}
			stringBuilder.Append(m_queue[0]);
			for (int i = 1; i < m_queue.Length; i++)
			{
				stringBuilder.Append("|");
				stringBuilder.Append(m_queue[i]);
			}
			stringBuilder.Append("/");
			stringBuilder.Append(m_currentIndex);
			return stringBuilder.ToString();
		}
	}
}
