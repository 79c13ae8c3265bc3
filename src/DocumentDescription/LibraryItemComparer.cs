/*
 * Orders library items by the field chosen in Order, which defaults to title.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace Fennovan.JalsaVel.DocumentDescription
{
	public class LibraryItemComparer : IComparer<LibraryItem>
	{
		public DocumentLibraryOrder Order { get; set; }

		public LibraryItemComparer()
		{
			Order = DocumentLibraryOrder.ByTitle;
		}

		public int Compare(LibraryItem x, LibraryItem y)
		{
			switch (Order)
			{
			case DocumentLibraryOrder.ByTitle:
				// string.Compare is culture-sensitive and sorts null before any string.
				return string.Compare(x.Name, y.Name);
			case DocumentLibraryOrder.ByAuthor:
				return string.Compare(x.Author, y.Author);
			case DocumentLibraryOrder.ByAddedDate:
				// The arguments are swapped, so the most recently added items come first.
				return DateTime.Compare(y.AddDate, x.AddDate);
			case DocumentLibraryOrder.ByExpiredDate:
				// Items without an expiry date sort after those that have one, and two undated
				// items are equal. For example, an item expiring in March comes before one
				// expiring in May, and both come before an undated item.
				if (!x.LoanExpirationDate.HasValue)
				{
					if (!y.LoanExpirationDate.HasValue)
					{
						return 0;
					}
					return 1;
				}
				if (!y.LoanExpirationDate.HasValue)
				{
					return -1;
				}
				return DateTime.Compare(x.LoanExpirationDate.Value, y.LoanExpirationDate.Value);
			default:
				throw new InvalidDataException("Somehow DocumentLibraryItemComparer is set to an order of documents that we haven't defined.");
			}
		}
	}
}
