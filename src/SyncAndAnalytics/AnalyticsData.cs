/*
 * Holds one named, typed value of an analytics event and turns it into a JSON property carrying a
 * type label and the value as text.
 */
using System;
using System.Globalization;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class AnalyticsData<T> : IAnalyticsData
    {
        private readonly T m_dataValue;
        private readonly string m_dataName;

        public string Name
        {
            get { return m_dataName; }
        }

        public AnalyticsData(string dataName, T dataValue)
        {
            m_dataValue = dataValue;
            m_dataName = dataName;
        }

        /// <summary>
        /// Picks the type label from six supported types by exact type match; any other T, such as
        /// a nullable or an enum, is accepted at construction but throws NotSupportedException
        /// here. For example, AnalyticsData&lt;int&gt;("acquisitionMethod", 3) gives Type Integer
        /// and Value 3, and a bool true gives Value True.
        /// </summary>
        public JsonAnalyticsProperty GenerateJsonAnalyticsProperty()
        {
            string type = string.Empty;
            
            if (typeof(T) == typeof(bool))
            {
                type = "Boolean";
            }
            else if (typeof(T) == typeof(double))
            {
                type = "Double";
            }
            else if (typeof(T) == typeof(float))
            {
                type = "Float";
            }
            else if (typeof(T) == typeof(int))
            {
                type = "Integer";
            }
            else if (typeof(T) == typeof(long))
            {
                type = "Long";
            }
            else if (typeof(T) == typeof(string))
            {
                type = "String";
            }
            else
            {
                throw new NotSupportedException("This AnalyticsData object tried to use a type that is currently not supported by Sync and Analytics.");
            }

            // Written in the invariant culture, so a double is always sent with a point as the
            // decimal separator; a null string value throws here.
            return new JsonAnalyticsProperty { Type = type, Value = ((IConvertible)m_dataValue).ToString(CultureInfo.InvariantCulture) };
        }
    }
}
