/*
 * Runs one browser on behalf of an outside caller. Packets read from an incoming channel trigger
 * navigation, script execution or shutdown, and each finished main-frame load is sent back as an
 * HTTP status packet. The caller polls CheckForEvents in a loop until IsRunning turns false. A
 * watchdog clears IsRunning and releases the browser, texture writer and both channels when no
 * incoming packet has arrived for over ten seconds.
 */
using System;
using System.Windows.Forms;
using Renterix.Cef;

namespace FentaVia
{
    public class CefAppInstance
    {
        public bool IsRunning = false;
        readonly Cef cefInstance;
        readonly TextureWriter textureWriter;
        readonly CefEventSender cefEventSender;
        readonly CefEventReciever cefEventReciever;
        /// <summary>
        /// This starts at construction time, so a new instance gets the full ten seconds before its
        /// first packet must arrive.
        /// </summary>
        DateTime lastMessageTime = DateTime.UtcNow;

        public CefAppInstance(Cef cefInstance, TextureWriter textureWriter, CefEventReciever cefEventReciever, CefEventSender cefEventSender)
        {
            this.cefInstance = cefInstance;
            this.textureWriter = textureWriter;
            this.cefInstance.SetTextureWriter(this.textureWriter);
            this.cefEventReciever = cefEventReciever;
            this.cefEventSender = cefEventSender;
            cefInstance.OnPageLoaded += OnPageLoaded;
            IsRunning = true;
        }

        public void CheckForEvents()
        {
            // At most one packet is handled per call, and null means nothing arrived.
            var recievedEvent = cefEventReciever.Recieve(100);
            if (recievedEvent != null)
                HandleIncomingEvent(recievedEvent);
            TimeSpan timeSinceLastMessage = DateTime.UtcNow - lastMessageTime;
            // Only handled incoming packets reset the clock, and the test is strictly greater: a
            // gap of 10.5 s triggers shutdown, but exactly 10 s does not.
            if (timeSinceLastMessage > TimeSpan.FromSeconds(10))
            {
                try
                {
                    // Any exception here is swallowed, but IsRunning is still cleared so the loop
                    // stops.
                    cefInstance.Shutdown();
                    textureWriter.Dispose();
                    cefEventReciever.Dispose();
                    cefEventSender.Dispose();
                    IsRunning = false;
                }
                catch { IsRunning = false; }
            }
        }

        public void HandleIncomingEvent(CefEventPacket recievedEvent)
        {
            lastMessageTime = DateTime.UtcNow;
            // we may at later point have other types of EventType we will handle here
            if (recievedEvent.Type == CefEventType.BrowserEvent)
            {
                var browserEvent = (recievedEvent.Event as BrowserEvent);
                switch (browserEvent.EventType)
                {
                    // at the moment we only handle incoming NavigateToURL,
                    // ExecuteJavaScript and Shutdown messages for the Browser EventType
                    case BrowserEventTypes.Shutdown:
                        // This only stops the polling loop and leaves disposal to the caller.
                        IsRunning = false;
                        break;
                    case BrowserEventTypes.NavigateToUrl:
                        cefInstance.StartNavigation(browserEvent.EventContents);
                        break;
                    case BrowserEventTypes.ExecuteJavaScript:
                        cefInstance.ExecuteJavaScript(browserEvent.EventContents);
                        break;
                }
            }
        }

        // send back the http status code
        void OnPageLoaded(int httpCode)
        {
            // The status travels as decimal text, so 404 becomes "404".
            var response = new CefEventPacket
            {
                Event = new BrowserEvent
                {
                    EventType = BrowserEventTypes.HTTPStatusCode,
                    EventContents = httpCode.ToString()
                },
                Type = CefEventType.BrowserEvent
            };
            cefEventSender.Send(response, 100);
        }

    }
}
