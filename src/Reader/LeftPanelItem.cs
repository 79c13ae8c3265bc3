namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// One of the panels a LeftPanelController switches between.
    /// </summary>
    public abstract class LeftPanelItem
    {
        /// <summary>
        /// Shows the panel.
        /// </summary>
        public abstract void Activate();

        /// <summary>
        /// Hides the panel.
        /// </summary>
        public abstract void Deactivate();
    }
}
