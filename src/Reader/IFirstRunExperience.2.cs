using System.Windows;

namespace Fennovan.JalsaVel.Reader
{
    public interface IFirstRunExperience
    {
        /// <summary>
        /// The flag reports whether reading the registry failed, so the check can decide without
        /// that data.
        /// </summary>
        bool ShouldRun(bool exceptionOnReadingRegistry);
        /// <summary>
        /// The owner window parents the first-run UI; the result reports how the run ended.
        /// </summary>
        bool Run(Window ownerWindow);
    }
}
