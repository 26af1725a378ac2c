/*
 * Passes the HTTP status of each finished main-frame load to cefInstance.InvokeOnPageLoaded, and
 * ignores loads of child frames such as iframes.
 */
using Xilium.CefGlue;

namespace FentaVia
{
    class CefLoadEvents : CefLoadHandler
    {
        readonly Cef cefInstance;

        public CefLoadEvents(Cef cefInstance)
        {
            this.cefInstance = cefInstance;
        }
        protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
            if (frame.IsMain)
                cefInstance.InvokeOnPageLoaded(httpStatusCode);
        }
    }
}
