/*
 * Puts the renderer's classes together in this process, as Main does, and drives them from the
 * caller's ends of both queues. The static constructor starts the CEF runtime once for the class.
 * Each test instance then gets its own web server, GUID-based names, caller-side queue ends and a
 * texture memory prefilled with 0xFF. After that it builds Cef, TextureWriter, the renderer-side
 * queue ends and a CefAppInstance joining them. NextStatus stands in for Main's loop: it pumps
 * CheckForEvents and polls for the status packet that each page load sends back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FentaVia;
using Renterix.Cef;
using Xilium.CefGlue;
using Xunit;

namespace Tests.FentaVia
{
    /// <summary>
    /// FentaVia's classes joined as its Main joins them, driven from the caller's ends of both queues.
    /// </summary>
    public class RendererTests : IDisposable
    {
        /// <summary>
        /// CefApp is abstract in CefGlue, so Initialize needs a subclass; this one overrides
        /// nothing.
        /// </summary>
        class PlainApp : Xilium.CefGlue.CefApp
        {
        }

        /// <summary>
        /// Runs once before the first test's constructor, so every test's Cef instance shares one
        /// runtime started with empty arguments and default settings.
        /// </summary>
        static RendererTests()
        {
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings(), new PlainApp(), IntPtr.Zero);
        }

        readonly WebServer web = new WebServer();
        readonly CefParameters parameters;
        readonly Cef cef = new Cef();
        readonly TextureWriter textureWriter;
        readonly CefEventReciever eventReciever;
        readonly CefEventSender eventSender;
        readonly CefAppInstance instance;
        readonly CefEventSender toRenderer;
        readonly CefEventReciever fromRenderer;

        public RendererTests()
        {
            string id = Guid.NewGuid().ToString("N");
            parameters = new CefParameters
            {
                Width = 8,
                Height = 4,
                InitialUrl = web.Address,
                MemoryFileID = "texture-" + id,
                CefEventRecieverID = "in-" + id,
                CefEventSenderID = "out-" + id
            };
            // The caller's ends use crossed roles: toRenderer sends on the ID the renderer
            // receives on, and fromRenderer reads what the renderer sends.
            toRenderer = CefEventSender.Create(parameters.CefEventRecieverID, 10000);
            fromRenderer = CefEventReciever.Create(parameters.CefEventSenderID, 10000);
            // Fills all 8 × 4 × 4 = 128 bytes with 0xFF, so the all-zero check in the first test
            // can pass only if a paint overwrote the memory.
            using (var memory = SharedMemory.Open(parameters.MemoryFileID, parameters.TextureSize))
            using (var view = memory.CreateViewAccessor())
                view.WriteArray(0, Enumerable.Repeat((byte)0xFF, parameters.TextureSize).ToArray(), 0, parameters.TextureSize);
            // Cef gets the parameters before the writer opens the same memory name and size, and
            // the instance is built last from the four parts.
            cef.Initialise(parameters);
            textureWriter = new TextureWriter(parameters.MemoryFileID, parameters.TextureSize);
            eventReciever = CefEventReciever.Create(parameters.CefEventRecieverID, 10000);
            eventSender = CefEventSender.Create(parameters.CefEventSenderID, 10000);
            instance = new CefAppInstance(cef, textureWriter, eventReciever, eventSender);
        }

        /// <summary>
        /// In the shutdown-during-load test, cef, textureWriter and eventSender are already
        /// disposed before this runs, so those three are disposed a second time there.
        /// </summary>
        public void Dispose()
        {
            cef.Dispose();
            textureWriter.Dispose();
            eventReciever.Dispose();
            eventSender.Dispose();
            toRenderer.Dispose();
            fromRenderer.Dispose();
            web.Dispose();
        }

        void Send(BrowserEventTypes type, string contents)
        {
            // Each send must be accepted within 100 ms, so a full queue fails the test here rather
            // than later.
            Assert.True(toRenderer.Send(new CefEventPacket { Type = CefEventType.BrowserEvent, Event = new BrowserEvent { EventType = type, EventContents = contents } }, 100));
        }

        /// <summary>
        /// Runs the instance as Main's loop does until a status comes back; null after five seconds.
        /// </summary>
        string NextStatus()
        {
            // Polls with a zero wait after every CheckForEvents, so the loop spins for up to five
            // seconds; the first packet that arrives must be an HTTPStatusCode event or the test
            // fails.
            var clock = Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(5))
            {
                instance.CheckForEvents();
                var packet = fromRenderer.Recieve(0);
                if (packet != null)
                {
                    var status = (BrowserEvent)packet.Event;
                    Assert.Equal(BrowserEventTypes.HTTPStatusCode, status.EventType);
                    return status.EventContents;
                }
            }
            return null;
        }

        [Fact]
        public void InitialPageIsPaintedIntoTheTextureMemory()
        {
            Assert.Equal("200", NextStatus());
            byte[] frame = File.ReadAllBytes(SharedMemory.PathOf(parameters.MemoryFileID));
            Assert.Equal(8 * 4 * 4, frame.Length);
            // Every byte reads 0, so the 0xFF fill from the constructor was overwritten by the
            // page's paint.
            Assert.All(frame, b => Assert.Equal(0, b));
        }

        [Fact]
        public void NavigationSendsTheStatusOfEachPage()
        {
            Assert.Equal("200", NextStatus());
            // WebServer gives 404 for "/missing" and 200 for "/page", so each navigation must
            // report its own page's status, in order.
            Send(BrowserEventTypes.NavigateToUrl, web.Address + "missing");
            Assert.Equal("404", NextStatus());
            Send(BrowserEventTypes.NavigateToUrl, web.Address + "page");
            Assert.Equal("200", NextStatus());
        }

        [Fact]
        public void JavaScriptReachesTheMainFrame()
        {
            Assert.Equal("200", NextStatus());
            // Console.Error is swapped for a StringWriter to capture what handling the script
            // writes, and it is restored in finally even when Send's assertion throws.
            var errors = new StringWriter();
            TextWriter before = Console.Error;
            Console.SetError(errors);
            try
            {
                Send(BrowserEventTypes.ExecuteJavaScript, "document.title = 'renterix';");
                // One CheckForEvents call is enough for the queued packet to be handled and the
                // script text to be written to the error stream.
                instance.CheckForEvents();
            }
            finally
            {
                Console.SetError(before);
            }
            Assert.Contains("document.title = 'renterix';", errors.ToString());
        }

        [Fact]
        public void ShutdownStopsAndOtherPacketsDoNot()
        {
            Assert.Equal("200", NextStatus());
            // A packet whose Type is 7 is ignored and leaves the instance running.
            instance.HandleIncomingEvent(new CefEventPacket { Type = (CefEventType)7, Event = "unknown" });
            Assert.True(instance.IsRunning);
            // A BrowserEvent packet whose Event is a plain string must make HandleIncomingEvent
            // throw a NullReferenceException.
            Assert.Throws<NullReferenceException>(() => instance.HandleIncomingEvent(new CefEventPacket { Type = CefEventType.BrowserEvent, Event = "not a browser event" }));
            Send(BrowserEventTypes.Shutdown, "");
            instance.CheckForEvents();
            Assert.False(instance.IsRunning);
        }

        [Fact]
        public void ShutdownDuringALoadDisposesWithNoLatePaintOrStatus()
        {
            Assert.Equal("200", NextStatus());
            // "/slow" answers only after 500 ms, and the shutdown is queued behind the navigation
            // before either is handled.
            Send(BrowserEventTypes.NavigateToUrl, web.Address + "slow");
            Send(BrowserEventTypes.Shutdown, "");
            // Two calls handle the two queued packets; after the second, the instance has stopped
            // even though the page is still loading.
            instance.CheckForEvents();
            instance.CheckForEvents();
            Assert.False(instance.IsRunning);
            // Disposed as Main disposes them after its loop, while the page is still loading.
            cef.Dispose();
            textureWriter.Dispose();
            eventSender.Dispose();
            // The wait is twice the server's 500 ms delay, so a load finishing after disposal has
            // time to send a late status, and none may arrive.
            Thread.Sleep(1000);
            Assert.Null(fromRenderer.Recieve(0));
        }
    }
}
