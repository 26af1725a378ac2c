/*
 * Runs the built renderer as a separate mono process and checks it only through the shared queues,
 * the texture memory file and its exit code. Start builds the command line and environment, and
 * NextStatus reads the one packet each page load reports. The first test creates both queue ends
 * before launching, passes encoded parameters, waits for the page status, checks the texture size,
 * then asks for shutdown. The second passes an argument that does not decode and relies on the
 * default queue name and the web host taken from the environment.
 */
using System;
using System.Diagnostics;
using System.IO;
using Renterix.Cef;
using Xunit;

namespace Tests.FentaVia
{
    /// <summary>
    /// FentaVia.exe started under Mono as the plugin starts it, with the caller's ends of both queues.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The exe path is quoted so that a base directory with spaces stays one argument, but the
        /// argument is appended bare; a base64 string has no spaces, so it arrives as one token.
        /// </summary>
        static Process Start(string argument, string webHost)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FentaVia.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + argument)
            {
                WorkingDirectory = Path.GetDirectoryName(exe),
                UseShellExecute = false
            };
            // The child inherits this variable; the first test sets it empty and the second sets
            // it to the local server's address.
            start.EnvironmentVariables["CEF_WEB_HOST"] = webHost;
            return Process.Start(start);
        }

        static string NextStatus(CefEventReciever reciever)
        {
            var packet = reciever.Recieve(15000);
            // Asserting non-null before the cast turns a 15-second timeout into an assertion
            // failure rather than a NullReferenceException.
            Assert.NotNull(packet);
            var status = (BrowserEvent)packet.Event;
            Assert.Equal(BrowserEventTypes.HTTPStatusCode, status.EventType);
            return status.EventContents;
        }

        [Fact]
        public void EncodedParametersLoadThePageAndShutdownEndsWithZero()
        {
            using (var web = new WebServer())
            {
                string id = Guid.NewGuid().ToString("N");
                var parameters = new CefParameters
                {
                    Width = 16,
                    Height = 8,
                    InitialUrl = web.Address + "missing",
                    MemoryFileID = "texture-" + id,
                    CefEventRecieverID = "in-" + id,
                    CefEventSenderID = "out-" + id
                };
                // The caller's ends are created before the process starts, with crossed roles:
                // this side sends on the renderer's receiver ID and receives on its sender ID.
                using (var toRenderer = CefEventSender.Create(parameters.CefEventRecieverID, 10000))
                using (var fromRenderer = CefEventReciever.Create(parameters.CefEventSenderID, 10000))
                using (var program = Start(parameters.EncodeToBase64(), ""))
                {
                    // WebServer answers 404 for "/missing", so this status shows that the encoded
                    // InitialUrl was loaded rather than a default page.
                    Assert.Equal("404", NextStatus(fromRenderer));
                    // The texture file holds four bytes per pixel: 16 × 8 × 4 = 512 bytes.
                    Assert.Equal(16 * 8 * 4, new FileInfo(SharedMemory.PathOf(parameters.MemoryFileID)).Length);
                    toRenderer.Send(new CefEventPacket { Type = CefEventType.BrowserEvent, Event = new BrowserEvent { EventType = BrowserEventTypes.Shutdown } }, 100);
                    // A clean shutdown must end the process within five seconds with exit code 0.
                    Assert.True(program.WaitForExit(5000));
                    Assert.Equal(0, program.ExitCode);
                }
            }
        }

        [Fact]
        public void TextThatIsNotParametersStartsWithTheDefaultsAndTenIdleSecondsEndIt()
        {
            using (var web = new WebServer())
            using (var fromRenderer = CefEventReciever.Create("OutSharedMemory", 10000))
            using (var program = Start("not-parameters", web.Address))
            {
                // "OutSharedMemory" is the fixed queue name the test expects the renderer to send
                // on when its argument does not decode.
                Assert.Equal("200", NextStatus(fromRenderer));
                var clock = Stopwatch.StartNew();
                Assert.True(program.WaitForExit(20000));
                // The clock starts after the first status and nothing more is sent, so the process
                // must end by itself between 5 and 20 seconds after the page load; the lower bound
                // rules out an immediate exit.
                Assert.InRange(clock.Elapsed.TotalSeconds, 5, 20);
                Assert.Equal(0, program.ExitCode);
            }
        }
    }
}
