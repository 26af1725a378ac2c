// Stand-in for the AppsFlyer SDK (stubs/Sdks/AppsFlyer): records the in-app events it is sent.
using System.Collections.Generic;

namespace AppsFlyerSDK
{
    public static class AppsFlyer
    {
        public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

        public static void sendEvent(string eventName, Dictionary<string, string> eventValues)
        {
            Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string>(eventValues)));
        }
    }
}
