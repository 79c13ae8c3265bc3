using System;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Debounces position changes: while the timer runs, only the last value passed to SetPosition
    /// is applied, and it is applied on the UI thread.
    /// </summary>
    public class DocumentPosition
    {
        #region private
        /// <summary>
        /// This is the length of time to wait to set a new document position if the user keeps
        /// scrolling continuously through the document.
        /// 
        /// It's important not to recalculate the page too often in such situations, both to avoid
        /// chewing up too much CPU and to avoid making the position jump all over the place.
        /// </summary>
        private const int c_newPositionWaitPeriod = 400;   // milliseconds

        readonly ReaderViewModel m_viewModel;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the page change is sent
        /// to the captured UI dispatcher.
        /// </summary>
        readonly System.Timers.Timer m_newPositionTimer;
        readonly System.Windows.Threading.Dispatcher m_uiDispatcher;

        double m_lastSetPosition;
        bool m_changesTemporarilyDisabled;

        #endregion

        #region public accessors
        public bool ChangesEnabled { get; set; }
        #endregion

        /// <summary>
        /// The current page divided by (TotalPages - 1): page 4 of 9 gives 4 / 8 = 0.5. A
        /// single-page document, a negative result or NaN all give 0.
        /// </summary>
        public double HumanReadableFraction
        {
            get
            {
                double totalPagesFp = m_viewModel.DocumentPageManager.TotalPages - 1;
                // Avoid division by 0.
                if (totalPagesFp != 0)
                {
                    double result = m_viewModel.DocumentPageManager.CurrentPage / totalPagesFp;
                    // Avoid negative fractions.  Note that compares to NaN always return false.
                    if (result > 0)
                        return result;
                }
                return 0;
            }
        }

        /// <summary>
        /// Must be constructed on the UI thread, because it captures the current dispatcher.
        /// ChangesEnabled starts false, so SetPosition does nothing until it is set.
        /// </summary>
        public DocumentPosition(ReaderViewModel viewModel, DocumentPageManager pageManager)
        {
            m_viewModel = viewModel;
            m_uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

            m_newPositionTimer = new System.Timers.Timer(c_newPositionWaitPeriod);
            m_newPositionTimer.Elapsed += OnNewPositionWaitPeriodElapsed;

            m_changesTemporarilyDisabled = false;
        }

        /// <summary>
        /// Some operations can change the position of a document as a side effect. We often
        /// do not want to track those changes, though.
        /// 
        /// This "switch" allows us to turn change-tracking off for a short amount of time--
        /// just the time needed to accommodate a single change notification.
        /// </summary>
        public void TemporarilyDisableChanges()
        {
            m_changesTemporarilyDisabled = true;
        }

        /// <summary>
        /// A pending temporary disable uses up exactly one call, even when ChangesEnabled is false,
        /// since it is checked first.
        /// </summary>
        public void SetPosition(double position)
        {
            if (m_changesTemporarilyDisabled)
            {
                m_changesTemporarilyDisabled = false;
                return;
            }

            if (!ChangesEnabled)
                return;

            m_lastSetPosition = position;

            // Don't set the position immediately. Instead, wait a bit, to avoid situations
            // in which the user is scrolling continuously through the document. This allows
            // us to avoid jumping around too much while the user is scrolling. It also
            // prevents us from putting too much load on the CPU as the user is scrolling.
            if (!m_newPositionTimer.Enabled)
                m_newPositionTimer.Enabled = true;
        }

        private void OnNewPositionWaitPeriodElapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            // The timer is switched off first so that the next SetPosition starts a fresh wait
            // instead of the timer repeating.
            m_newPositionTimer.Enabled = false;

            // The fraction is scaled by TotalPages: 0.5 with 10 pages goes to page 5.0.
            double page = m_lastSetPosition * m_viewModel.DocumentPageManager.TotalPages;
            m_uiDispatcher.BeginInvoke(new Action(() => m_viewModel.GoToPage(page, true)));
        }
    }
}
