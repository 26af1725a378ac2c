/*
 * Gives CEF the render, load and life-span handlers for one windowless browser. It forwards
 * navigation, script and close requests to the browser that the life-span handler captured.
 */
using Xilium.CefGlue;

namespace FentaVia
{
    class CefClient : Xilium.CefGlue.CefClient
    {
        private Cef cefInstance;
        private readonly CefRenderEvents cefRenderEvents;
        private readonly CefLoadEvents cefLoadEvents;
        private readonly CefLifeSpanEvents cefLifeSpanEvents;

        public CefClient(int width, int height, Cef cefInstance)
        {
            this.cefInstance = cefInstance;
            cefRenderEvents = new CefRenderEvents(width, height);
            cefLoadEvents = new CefLoadEvents(cefInstance);
            cefLifeSpanEvents = new CefLifeSpanEvents(cefInstance);
        }

        public void SetTextureWriter(TextureWriter textureWriter)
        {
            cefRenderEvents.TextureWriter = textureWriter;
        }
        
        /// <summary>
        /// Browser is only set after CEF has called OnAfterCreated, so this method and the two
        /// below need the browser to exist first.
        /// </summary>
        public void NavigateToURL(string url)
        {
            cefLifeSpanEvents.Browser.GetMainFrame().LoadUrl(url);
        }

        public void ExecuteJavaScript(string jsCode)
        {
            var mainFrame = cefLifeSpanEvents.Browser.GetMainFrame();
            mainFrame.ExecuteJavaScript(jsCode, mainFrame.Url, 0);
        }

        public void Shutdown()
        {
            // A non-forced close lets the page run its unload handlers before the browser goes
            // away.
            cefLifeSpanEvents.Browser.GetHost().CloseBrowser(false);
            cefLifeSpanEvents.Browser.Dispose();
        }

        protected override CefRenderHandler GetRenderHandler()
        {
            return cefRenderEvents;
        }
        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return cefLifeSpanEvents;
        }
        protected override CefLoadHandler GetLoadHandler()
        {
            return cefLoadEvents;
        }

    }

}
