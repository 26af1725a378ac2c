// Stand-in for Xilium.CefGlue (stubs/CefGlue): the windowless browser, plain. LoadUrl fetches the URL
// over HTTP (the host in the setting CEF_WEB_HOST, when set, takes the place of the URL's host),
// then paints one blank BGRA frame of the view size and reports the real status code.
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace Xilium.CefGlue
{
    public sealed class CefBrowser : IDisposable
    {
        internal readonly CefClient Client;
        internal bool IsClosed;
        readonly CefFrame mainFrame;
        readonly CefBrowserHost host;

        internal CefBrowser(CefClient client)
        {
            Client = client;
            mainFrame = new CefFrame(this);
            host = new CefBrowserHost(this);
        }

        public CefFrame GetMainFrame()
        {
            return mainFrame;
        }

        public CefBrowserHost GetHost()
        {
            return host;
        }

        public void Dispose()
        {
        }
    }

    public sealed class CefBrowserHost
    {
        readonly CefBrowser browser;

        internal CefBrowserHost(CefBrowser browser)
        {
            this.browser = browser;
        }

        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url)
        {
            CefRuntime.PostTask(() =>
            {
                var browser = new CefBrowser(client);
                client.GetLifeSpanHandler()?.OnAfterCreated(browser);
                browser.GetMainFrame().LoadUrl(url);
            });
        }

        /// <summary>
        /// Waits for a paint or load end in progress; a closed browser delivers none after it.
        /// </summary>
        public void CloseBrowser(bool forceClose)
        {
            lock (browser)
                browser.IsClosed = true;
        }
    }

    public sealed class CefFrame
    {
        readonly CefBrowser browser;

        internal CefFrame(CefBrowser browser)
        {
            this.browser = browser;
        }

        public string Url { get; private set; }

        public bool IsMain
        {
            get { return true; }
        }

        public void LoadUrl(string url)
        {
            CefRuntime.PostTask(() => Load(url));
        }

        public void ExecuteJavaScript(string code, string scriptUrl, int startLine)
        {
            // Here the script text is only written to standard error and scriptUrl and startLine
            // are ignored, whereas CefGlue runs the script in the frame.
            Console.Error.WriteLine(code);
        }

        void Load(string url)
        {
            if (browser.IsClosed)
                return;
            Url = url;
            int status;
            try
            {
                using (var response = (HttpWebResponse)WebRequest.Create(Redirect(url)).GetResponse())
                    status = (int)response.StatusCode;
            }
            catch (WebException e) when (e.Response is HttpWebResponse failed)
            {
                status = (int)failed.StatusCode;
            }
            catch (WebException)
            {
                return;
            }
            lock (browser)
            {
                if (browser.IsClosed)
                    return;
                CefRenderHandler render = browser.Client.GetRenderHandler();
                if (render != null)
                {
                    render.GetViewRect(browser, out CefRectangle rect);
                    int size = rect.Width * rect.Height * 4;
                    IntPtr buffer = Marshal.AllocHGlobal(size);
                    Marshal.Copy(new byte[size], 0, buffer, size);
                    render.OnPaint(browser, CefPaintElementType.View, new[] { rect }, buffer, rect.Width, rect.Height);
                    Marshal.FreeHGlobal(buffer);
                }
                browser.Client.GetLoadHandler()?.OnLoadEnd(browser, this, status);
            }
        }

        static string Redirect(string url)
        {
            string host = Environment.GetEnvironmentVariable("CEF_WEB_HOST");
            if (string.IsNullOrEmpty(host))
                return url;
            return new Uri(new Uri(host), new Uri(url).PathAndQuery).ToString();
        }
    }
}
