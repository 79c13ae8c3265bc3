/*
 * Holds a settable flag recording whether a search is running.
 */
namespace Fennovan.JalsaVel.ViewModels
{
    public class SearchGuard
    {
        public bool CurrentlySearching { get; set; }

        public SearchGuard()
        {
            CurrentlySearching = false;
        }
    }
}
