using System;

namespace Renterix.Cef
{
    public enum CefEventType
    {
        BrowserEvent
    }

    public enum BrowserEventTypes
    {
        Shutdown,
        NavigateToUrl,
        ExecuteJavaScript,
        HTTPStatusCode
    }

    /// <summary>
    /// One message between the plugin and the renderer process; Type says what Event holds.
    /// </summary>
    [Serializable]
    public class CefEventPacket
    {
        public CefEventType Type;
        public object Event;
    }

    [Serializable]
    public class BrowserEvent
    {
        public BrowserEventTypes EventType;
        public string EventContents;
    }
}
