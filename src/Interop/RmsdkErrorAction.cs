/*
 * Holds a list of error actions and finds the one for a reported native error, either by message
 * or, for document loading, by DocLoadError value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fennovan.JalsaVel.Interop
{
    public class RmsdkErrorActionDictionary<T>
    {
        #region Member variables
        protected readonly List<RmsdkErrorAction<T>> m_errorActionList;
        #endregion

        #region Constructor
        public RmsdkErrorActionDictionary()
        {
            m_errorActionList = new List<RmsdkErrorAction<T>>();
        }
        #endregion

        #region Methods for filling and querrying the ErrorAction list
        public void AddErrorAction(RmsdkErrorAction<T> errorAction)
        {
            m_errorActionList.Add(errorAction);
        }

        public RmsdkErrorAction<T> GetErrorAction(string fullErrorMsg)
        {
            if (string.IsNullOrEmpty(fullErrorMsg))
                throw new ArgumentException("The parameter 'fullErrorMsg' should be a valid string.");

            // Entries are searched in the order they were added, so the first whose Matches
            // accepts the message wins; null means no entry matched.
            return m_errorActionList.FirstOrDefault(e => e.Matches(fullErrorMsg));
        }
        #endregion
    }

    public class DocLoadErrorActionDictionary : RmsdkErrorActionDictionary<DocLoadError>
    {
        #region Constructor
        public DocLoadErrorActionDictionary()
        { }
        #endregion

        #region Methods for runnning the ErrorAction list
        public RmsdkErrorAction<DocLoadError> GetErrorAction(DocLoadError error)
        {
            // Returns the first entry added for that error, or null if none was.
            return m_errorActionList.FirstOrDefault(e => e.Error == error);
        }
        #endregion
    }
}
