/*
 * Captures the browser and its host when CEF creates them, and keeps pop-ups inside the existing
 * off-screen browser.
 */
using Xilium.CefGlue;

namespace FentaVia
{
    class CefLifeSpanEvents : CefLifeSpanHandler
    {
        public CefBrowser Browser = null;
        public CefBrowserHost BrowserHost = null;
        readonly Cef cefInstance;

        public CefLifeSpanEvents(Cef cefInstance)
        {
            this.cefInstance = cefInstance;
        }
        protected override void OnAfterCreated(CefBrowser browser)
        {
            // CefClient reaches the main frame through this field, so it must be set before any
            // navigation or script call.
            Browser = browser;
            BrowserHost = browser.GetHost();
        }

        protected override bool OnBeforePopup(
            CefBrowser browser,
            CefFrame frame,
            string targetUrl,
            string targetFrameName,
            CefWindowOpenDisposition targetDisposition,
            bool userGesture,
            CefPopupFeatures popupFeatures,
            CefWindowInfo windowInfo,
            ref Xilium.CefGlue.CefClient client,
            CefBrowserSettings settings,
            ref CefDictionaryValue extraInfo,
            ref bool noJavascriptAccess)
        {
            // Loads the pop-up target into the existing main frame; returning true then cancels
            // creation of a separate pop-up browser.
            browser.GetMainFrame().LoadUrl(targetUrl);
            return true;
        }
    }
}
