/*
 * Turns reader links of the form scheme "://" command "/" argument into command objects. Static
 * CreateInstance strips the scheme prefix and asks each registered factory in array order; the
 * first whose CommandName matches builds the command from the text after the first slash.
 * Subclasses implement Execute and reach the view model, dispatcher and browsing flag through
 * protected properties.
 */
using Fennovan.JalsaVel.ViewModels;
using System.Windows.Threading;

namespace Fennovan.JalsaVel.Reader
{
    public abstract class FennovanLinkCommandFactory
    {
        #region Public methods

        /// <summary>
        /// Only the link is lowercased; CommandName is compared as written, so it must be lowercase
        /// to match. A CommandName of "abc" matches "ABC/1".
        /// </summary>
        public bool MatchCommand(string link)
        {
            string lowerLink = link.ToLowerInvariant();
            return lowerLink.StartsWith(CommandName);
        }

        /// <summary>
        /// Returns everything after the first slash: "cmd/a/b" gives "a/b", and a link with no
        /// slash gives an empty string.
        /// </summary>
        public virtual string ExtractLinkArgument(string link)
        {
            const string argumentSeparator = "/";
            
            int slashIndex = link.IndexOf(argumentSeparator);
            if(slashIndex < 0)
                return string.Empty;

            return link.Substring(slashIndex + 1);
        }

        #endregion
        #region Public abstract methods

        public abstract FennovanLinkCommand CreateInstance(string linkArgument, LibraryViewModel viewModel,
            Dispatcher dispatcher, bool isInternalWebBrowsing);

        #endregion
        #region Protected abstract members

        protected abstract string CommandName { get; }

        #endregion
    }

    public abstract class FennovanLinkCommand
    {
        #region Public methods

        public FennovanLinkCommand(LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
        {
            m_libraryViewModel = viewModel;
            m_dispatcher = dispatcher;
            m_isInternalWebBrowsing = isInternalWebBrowsing;
        }

        #endregion

        public static FennovanLinkCommand CreateInstance(string link, LibraryViewModel viewModel,
            Dispatcher dispatcher, bool isInternalWebBrowsing)
        {
            // The scheme check is case-sensitive, unlike command matching. Links without the
            // prefix produce null.
            if (!link.StartsWith(s_readerLinkPrefix))
                return null;

            link = link.Substring(s_readerLinkPrefix.Length);

            // The first matching factory wins, so array order decides when one command name is a
            // prefix of another.
            foreach (FennovanLinkCommandFactory fennovanLinkCommandFactory in s_fennovanLinkCommandFactories)
            {
                if (fennovanLinkCommandFactory.MatchCommand(link))
                    return fennovanLinkCommandFactory.CreateInstance(fennovanLinkCommandFactory.ExtractLinkArgument(link),
                        viewModel, dispatcher, isInternalWebBrowsing);
            }
            // Null is also returned when no factory matches.
            return null;
        }

        #region Public abstract methods

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <returns>False if there was an error, true otherwise.</returns>
        public abstract bool Execute();

        #endregion
        #region Protected methods

        protected LibraryViewModel ViewModel
        {
            get { return m_libraryViewModel; }
        }

        protected Dispatcher Dispatcher
        {
            get { return m_dispatcher; }
        }

        protected bool IsInternalWebBrowsing
        {
            get { return m_isInternalWebBrowsing; }
        }

        #endregion

        #region Private members

        private readonly LibraryViewModel m_libraryViewModel;
        private readonly Dispatcher m_dispatcher;
        private readonly bool m_isInternalWebBrowsing;

        private static readonly string s_readerLinkPrefix;
        private static readonly FennovanLinkCommandFactory[] s_fennovanLinkCommandFactories;

        /// <summary>
        /// Runs once before first use; it fixes the factory list and reads the scheme from the
        /// "LinkCommandScheme" resource string.
        /// </summary>
        static FennovanLinkCommand()
        {
            s_fennovanLinkCommandFactories = new FennovanLinkCommandFactory[]
                                          {
                                              new FennovanLinkDownloadCommandFactory(),
                                              new FennovanLinkFulfillCommandFactory()
                                          };

            s_readerLinkPrefix = App.GetString("LinkCommandScheme") + "://";
        }

        #endregion
    }
}
