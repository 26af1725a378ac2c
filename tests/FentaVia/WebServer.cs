/*
 * Serves HTTP on a loopback port chosen by the system. The constructor binds a TcpListener to port
 * 0 to learn a free port, releases it, and starts an HttpListener on that address. A background
 * thread takes requests one at a time and answers each with the fixed status for its path and an
 * HTML body that echoes the path. Dispose closes the listener, which ends that thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.FentaVia
{
    /// <summary>
    /// A local web server for the renderer's page loads: "/" and "/page" exist, "/slow" answers after
    /// half a second, anything else is 404.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Address;

        public WebServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with "/", and callers append paths such as "missing"
            // straight onto Address.
            Address = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Address);
            listener.Start();
            // A background thread does not keep the test process alive if Dispose is never called.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string path = context.Request.Url.AbsolutePath;
                // Requests are handled one at a time, so a "/slow" request also delays any request
                // queued behind it by 500 ms.
                if (path == "/slow")
                    Thread.Sleep(500);
                // Only the path is compared, so a query string does not change the status.
                context.Response.StatusCode = path == "/" || path == "/page" || path == "/slow" ? 200 : 404;
                byte[] body = Encoding.UTF8.GetBytes("<html><body>" + path + "</body></html>");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
