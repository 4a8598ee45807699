// Stand-in for Unity's UnityEngine.Analytics.Analytics: custom events are written to the log, nothing is sent.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Only Ok here, and CustomEvent always returns it; Unity's AnalyticsResult also has failure
    /// values, such as TooManyItems.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok = 0
    }

    public static class Analytics
    {
        /// <summary>Logs "Analytics: name {k=v, ...}" and answers Ok.</summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Analytics: ").Append(customEventName).Append(" {");
            if (eventData != null)
            {
                bool first = true;
                foreach (KeyValuePair<string, object> kv in eventData)
                {
                    if (!first)
                        sb.Append(", ");
                    first = false;
                    sb.Append(kv.Key).Append('=').Append(System.Convert.ToString(kv.Value, CultureInfo.InvariantCulture));
                }
            }
            sb.Append('}');
            Debug.Log(sb.ToString());
            return AnalyticsResult.Ok;
        }
    }
}
