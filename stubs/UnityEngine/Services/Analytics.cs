// Stand-in for Unity Analytics, legacy (UnityEngine.Analytics) and Gaming Services (Unity.Services.Analytics) (stubs/UnityEngine/Services): records every event it is given.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        /// <summary>
        /// Keeps a copy of each event in Events and returns nothing, whereas Unity's CustomEvent
        /// queues the event for sending and returns an AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(customEventName, new Dictionary<string, object>(eventData ?? new Dictionary<string, object>())));
        }
    }
}

namespace Unity.Services.Analytics
{
    public class AnalyticsService
    {
        public static AnalyticsService Instance { get; } = new AnalyticsService();

        public readonly List<KeyValuePair<string, IDictionary<string, object>>> Events = new List<KeyValuePair<string, IDictionary<string, object>>>();

        public void CustomData(string eventName, IDictionary<string, object> eventParams)
        {
            Events.Add(new KeyValuePair<string, IDictionary<string, object>>(eventName, new Dictionary<string, object>(eventParams ?? new Dictionary<string, object>())));
        }
    }
}
