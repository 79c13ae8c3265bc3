namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Each analytics item gives its name and makes its own JSON property, using the
    /// Newtonsoft.Json output it serialises to.
    /// </summary>
    public interface IAnalyticsData
    {

        #region Public Methods
     
        /// <summary>
        /// Generates the json analytics property.
        /// </summary>
        /// <returns>The json analytics property.</returns>
        JsonAnalyticsProperty GenerateJsonAnalyticsProperty();

        #endregion

        #region Properties

        /// <summary>
        /// The name of this object.
        /// </summary>
        string Name { get; }
        #endregion
    }
}
