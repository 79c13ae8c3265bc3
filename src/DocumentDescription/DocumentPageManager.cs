/*
 * Drives navigation over a native document and renderer, keeping the page view, link areas, stored
 * reading position and back-button history in step. Each navigation method checks for an expired
 * loan, calls the optional BeforePageChangeMethod, moves the renderer through
 * NativeCommandExecutor and then runs UpdatePositionRelatedItems. Jumps can record the position
 * being left on the BackPageStack, while plain screen turns count towards clearing it. Forward
 * screen turns also report progress to the cloud service and to analytics.
 */
using System;
using System.Linq;
using System.Windows;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.SyncAndAnalytics;
using IntPtr = System.IntPtr;

namespace Fennovan.JalsaVel.DocumentDescription
{
	public class DocumentPageManager : IDisposable
	{
		private readonly IntPtr m_nativeDoc;
		private readonly IntPtr m_renderer;
		private readonly Document m_document;
		private readonly DocumentLibraryItem m_libraryItem;
		private readonly IDocumentPage m_documentPage;
		private readonly BackPageStack m_backPageStack;

		// Cache of total page count to avoid repeated interop calls.
		private double? m_totalPageCount;

		/// <summary>
		/// Clickable link areas on the current view, refreshed at construction and after every
		/// position update.
		/// </summary>
		private InternalLinkInfo[] m_linkInfos;
		

		#region Properties

		public Action UpdatePageRenderMethod { get; set; }
		public Action BeforePageChangeMethod { get; set; }
		public Location CurrentLocation
		{
			get
			{
				// Null without a renderer; BackPage disposes the location it gets from here.
				return m_renderer != IntPtr.Zero ? NativeCommandExecutor.Instance.GetCurrentLocation(m_renderer) : null;
			}
		}

		public double CurrentPage
		{
			get
			{
				return m_renderer != IntPtr.Zero ? NativeCommandExecutor.Instance.GetCurrentPagePosition(m_renderer) : 0.0;
			}
		}

		public int CurrentHumanReadablePage
		{
			get
			{
				// Truncates the 0-based position and adds one, so position 4.7 gives page 5. The
				// setter converts back to 0-based and records a back page.
				return (int)CurrentPage + 1;
			}

			set
			{
				JumpToPage(value - 1, true);
			}
		}

		public double TotalPages
		{
			get
			{
				if (m_nativeDoc == IntPtr.Zero)
				{
					throw new InvalidOperationException();
				}

				// Set the m_totalPageCount using an interop call if it is not cached.
				if (m_totalPageCount == null)
				{
					// Read once and cached for this manager; without a native document the
					// property throws instead.
					m_totalPageCount = NativeCommandExecutor.Instance.GetPageCount(m_nativeDoc);
				}
				return m_totalPageCount.Value;
			}
		}

		public double CurrentPercentage
		{
			get
			{
				// Uses the 0-based position, so position 49 of 200 pages gives 24.5. A zero page
				// count gives 0.
				return TotalPages > 0.0 ? CurrentPage / TotalPages * 100.0 : 0.0;
			}
		}

		public double CurrentHumanReadablePercentage
		{
			get
			{
				// Uses the 1-based page, so position 49.6 of 200 gives 50 / 200 = 25.
				return TotalPages > 0.0 ? CurrentHumanReadablePage / TotalPages * 100.0 : 0.0;
			}
		}
		#endregion

		// Constructor
		public DocumentPageManager(IntPtr nativeDoc, IntPtr renderer, Document document, DocumentLibraryItem libraryItem)
		{
			m_nativeDoc = nativeDoc;
			m_renderer = renderer;
			m_document = document;
			m_libraryItem = libraryItem;
			m_documentPage = App.Instance.DocumentPage;
			m_backPageStack = new BackPageStack(m_documentPage);

			UpdateLinkInfos();
		}

		public void JumpToLocation(Location location, bool updateBackPageStack)
		{
			if (m_renderer == IntPtr.Zero)
			{
				throw new InvalidOperationException("Cannot set location without renderer.");
			}

			if (!CheckIfNavigationIsPossible())
			{
				return;
			}
			BeforePageChange();

			// Captured before navigating, so the entry holds the position being left rather than
			// the target.
			BackPage backPage = updateBackPageStack ? new BackPage(this) : null;

			NativeCommandExecutor.Instance.NavigateToLocation(m_renderer, location);
			UpdatePositionRelatedItems();

			if (updateBackPageStack)
			{
				// Pushing also resets the page-turn counter and shows the back button with the
				// number of the page that was left.
				m_backPageStack.Push(backPage);
			}
		}

		/// <summary>
		/// Basic global jump function which works in page=0 indexed coordinates.
		/// </summary>
		/// <param name="page"></param>
		/// <param name="updateBackPageStack"></param>
		/// <exception cref="PageDocumentException"></exception>
		/// <exception cref="NativeErrorException"></exception>
		public void JumpToPage(double page, bool updateBackPageStack)
		{
			//Only navigate if possible.
			if (!CheckIfNavigationIsPossible())
			{
				return;
			}

			//Handle requests out of page bounds.
			if (page < 0)
			{
				// Out-of-range requests are clamped: with 120 pages, -3 becomes page 0 and 150
				// becomes page 119.
				page = 0;
			}
			else if (page >= TotalPages)
			{
				page = TotalPages - 1;
			}

			BeforePageChange();

			BackPage backPage = updateBackPageStack ? new BackPage(this) : null;

			NativeCommandExecutor.Instance.NavigateToPagePosition(m_nativeDoc, m_renderer, page);
			UpdatePositionRelatedItems();

			if (updateBackPageStack)
			{
				m_backPageStack.Push(backPage);
			}
		}

		public void ReturnToBackPage()
		{
			if (m_renderer == IntPtr.Zero)
			{
				throw new InvalidOperationException("Cannot set location without renderer.");
			}

			if (!CheckIfNavigationIsPossible())
			{
				return;
			}

			// Popped before BeforePageChange, so an empty stack means nothing happens at all. The
			// position being left is not pushed, so going back cannot be undone.
			BackPage backPage = m_backPageStack.Pop();
			if (backPage == null)
			{
				return;
			}

			BeforePageChange();

			// The popped entry's location is disposed once the renderer has moved to it.
			NativeCommandExecutor.Instance.NavigateToLocation(m_renderer, backPage.Location);
			backPage.Dispose();
			UpdatePositionRelatedItems();
		}

		public void JumpToCfi(string cfi, bool updateBackPageStack)
		{
			// JumpToLocation does not keep the passed location, so it can be disposed as soon as
			// the jump returns.
			using (Location cfiLocation = m_document.GetLocationFromBookmark(cfi))
			{
				JumpToLocation(cfiLocation, updateBackPageStack);
			}
		}
		
		public bool NextScreen(CloudSyncBookIdentifier cloudSyncBookIdentifier)
		{
			if (!CheckIfNavigationIsPossible())
			{
				return false;
			}

			// Runs even when the renderer cannot advance, because it happens before the attempt.
			BeforePageChange();

			// Attempt to show next screen
			bool retVal = NativeCommandExecutor.Instance.NextScreen(m_renderer);

			if (retVal)
			{
				// Only a successful turn updates the view, reports progress and counts towards
				// clearing the back history.
				UpdatePositionRelatedItems();
				RegisterPageForward(cloudSyncBookIdentifier);
				m_backPageStack.RegisterPageTurn();
			}

			return retVal;
		}

		public bool PreviousScreen()
		{
			if (!CheckIfNavigationIsPossible())
			{
				return false;
			}

			BeforePageChange();
			bool retVal = NativeCommandExecutor.Instance.PreviousScreen(m_renderer);

			if (retVal)
			{
				UpdatePositionRelatedItems();
				m_backPageStack.RegisterPageTurn();
			}


			return retVal;
		}

		public void NavigateToBookmark(string bookmark)
		{
			// Bookmark jumps always record a back page.
			using (Location location = NativeCommandExecutor.Instance.GetLocationFromBookmark(m_nativeDoc, bookmark))
			{
				JumpToLocation(location, true);
			}
		}

		public bool IsPointInsideLinkBox(Point point)
		{
			if (m_linkInfos == null)
			{
				return false;
			}
			return m_linkInfos.Any(l => l.IsPointInLink(point));
		}

		private void UpdateLinkInfos()
		{
			m_linkInfos = m_document.GetCurrentLinkInfos();
		}

		/// <summary>
		/// This should be called whenever position related things are updated (i.e jumping
		/// to location or moving next/prev screen.
		/// </summary>
		public void UpdatePositionRelatedItems()
		{
			// Page must be updated first, as data required to update page position is
			// stored in the rendered page.
			if (UpdatePageRenderMethod != null)
			{
				UpdatePageRenderMethod();
			}

			// Re-read after rendering so the link areas match the page now shown.
			UpdateLinkInfos();

			// Update page position stored in the library item / content record.
			m_libraryItem.TypeCharacteristics.UpdatePagePosition(m_documentPage);
		}

		public void UpdateBackPageStack(BackPage backPage)
		{
			// For callers that capture a BackPage themselves before moving; the stack takes
			// ownership and disposes it later.
			m_backPageStack.Push(backPage);
		}

		public bool CheckIfNavigationIsPossible()
		{
			if (m_libraryItem.LoanExpirationDate != null)
			{
				if (m_libraryItem.LoanExpirationDate.Value < System.DateTime.Now)
				{
					// The message appears on every blocked attempt. An item without an expiry date
					// can always be navigated.
					App.DisplaySimpleMessage("LoanExpiredTitle", "LoanExpiredMessage");
					return false;
				}
			}
			return true;
		}

		private void BeforePageChange()
		{
			if (BeforePageChangeMethod != null)
			{
				BeforePageChangeMethod();
			}
		}

		private void RegisterPageForward(CloudSyncBookIdentifier cloudSyncBookIdentifier)
		{
			// Any exception ends the reporting silently, so a failure part-way can leave the cloud
			// turn registered without the analytics events.
			try
			{
				//Calculate page and percentage read values.
				double pageNumber = m_document.GetPageNumberFromCurrentLocation();
				string cfi = m_document.GetCfiFromCurrentLocation();

				double totalPageCount = m_document.GetEndBookPageNumber();

				CloudService.Instance.RegisterPageTurn(pageNumber, cloudSyncBookIdentifier, cfi, m_libraryItem.Name,
				                                       totalPageCount, m_libraryItem.ContentRecord);

				// Progress as a whole, truncated percentage: page 45 of 200 gives 22.
				int tripwirePercentage = (int)(pageNumber / totalPageCount * 100);

				// Register a tripwire event at set intervals.
				if (tripwirePercentage >= m_libraryItem.ContentRecord.PrivateData.LastTripwirePercentage + AnalyticsEngine.Instance.TripwirePercentage)
				{
					// An event fires once progress has grown by at least the engine's step since
					// the last event. For example, with a last value of 10 and a step of 10, a
					// current value of 22 fires and is stored, so the next event needs 32.
					DocumentProgressTripwireAnalyticsEvent tripwireAnalyticsEvent = new DocumentProgressTripwireAnalyticsEvent(tripwirePercentage, m_libraryItem);
					AnalyticsEngine.Instance.AddAnalyticsEvent(tripwireAnalyticsEvent);
					m_libraryItem.ContentRecord.PrivateData.LastTripwirePercentage = tripwirePercentage;
				}

				TOCItem enclosingChapter = m_document.FindEnclosingChapter(pageNumber);
				// Outside any chapter, the section title is empty and its offset is 0.
				string currentSectionTitle = enclosingChapter != null ? enclosingChapter.Title : string.Empty;
				double currentSectionPageOffset = enclosingChapter != null ? enclosingChapter.PagePosition : 0.0;

				// The stored total is added to the seconds elapsed since reading started.
				int totalTimeSpentReadingSeconds = m_libraryItem.ContentRecord.PrivateData.TotalTimeSpent;
				// ReSharper disable once PossibleInvalidOperationException
				if (App.Instance.DocumentPage.BookReadingStartTime != null)
				{
					// Adds the current session's elapsed time, truncated to whole seconds, to the
					// stored total for this event only; the record itself is not updated here.
					TimeSpan timeSinceReadingStarted = System.DateTime.UtcNow - App.Instance.DocumentPage.BookReadingStartTime.Value;
					totalTimeSpentReadingSeconds += (int)timeSinceReadingStarted.TotalSeconds;
				}

				// A missing first-read date is sent as 0.
				long firstReadTime = m_libraryItem.ContentRecord.PrivateData.FirstReadDate != null
					                     ? m_libraryItem.ContentRecord.PrivateData.FirstReadDate.Value
					                     : 0;

				//Add the event.
				PageTurnAnalyticsEvent pageTurnAnalyticsEvent = new PageTurnAnalyticsEvent(currentSectionTitle, firstReadTime,
				                                                                           currentSectionPageOffset,
				                                                                           totalTimeSpentReadingSeconds, tripwirePercentage, m_libraryItem);
				AnalyticsEngine.Instance.AddAnalyticsEvent(pageTurnAnalyticsEvent);
			}
			catch (Exception)
			{
				//Do not care if this fails for some reason.
			}
		}

		public void Dispose()
		{
			// Disposes every location still held in the back history.
			m_backPageStack.Dispose();
		}
	}
}
