using System;
using Renterix.Cef;
using Xilium.CefGlue;

namespace FentaVia
{
    /// <summary>
    /// Wraps the client and its windowless browser: navigation, scripts, shutdown and the page
    /// loaded event.
    /// </summary>
    public class Cef : IDisposable
    {
        CefClient client;
        bool isShutDown = false;

        public event Action<int> OnPageLoaded;

        /// <summary>
        /// Creates the client and the windowless browser on InitialUrl; CEF creates it on its own
        /// thread.
        /// </summary>
        public void Initialise(CefParameters parameters)
        {
            client = new CefClient(parameters.Width, parameters.Height, this);
            var windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsWindowless(IntPtr.Zero, true);
            CefBrowserHost.CreateBrowser(windowInfo, client, new CefBrowserSettings(), parameters.InitialUrl);
        }

        public void SetTextureWriter(TextureWriter textureWriter)
        {
            client.SetTextureWriter(textureWriter);
        }

        public void StartNavigation(string url)
        {
            client.NavigateToURL(url);
        }

        public void ExecuteJavaScript(string code)
        {
            client.ExecuteJavaScript(code);
        }

        public void Shutdown()
        {
            client.Shutdown();
            isShutDown = true;
        }

        public void InvokeOnPageLoaded(int httpStatusCode)
        {
            OnPageLoaded?.Invoke(httpStatusCode);
        }

        /// <summary>
        /// Closes the browser if a Shutdown message ended the loop before it was closed.
        /// </summary>
        public void Dispose()
        {
            if (!isShutDown)
                Shutdown();
        }
    }
}
