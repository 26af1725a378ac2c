// Stand-in for Xilium.CefGlue (stubs/CefGlue): the client and the handler types the program overrides,
// with the plain value types they take.
using System;

namespace Xilium.CefGlue
{
    public abstract class CefClient
    {
        protected internal virtual CefRenderHandler GetRenderHandler()
        {
            return null;
        }

        protected internal virtual CefLifeSpanHandler GetLifeSpanHandler()
        {
            return null;
        }

        protected internal virtual CefLoadHandler GetLoadHandler()
        {
            return null;
        }
    }

    public abstract class CefRenderHandler
    {
        protected internal abstract void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height);
        protected internal abstract void GetViewRect(CefBrowser browser, out CefRectangle rect);
        protected internal abstract void OnAcceleratedPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr sharedHandle);
        protected internal abstract CefAccessibilityHandler GetAccessibilityHandler();
        protected internal abstract void OnImeCompositionRangeChanged(CefBrowser browser, CefRange selectedRange, CefRectangle[] characterBounds);
        protected internal abstract bool GetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo);
        protected internal abstract void OnPopupSize(CefBrowser browser, CefRectangle rect);
        protected internal abstract void OnScrollOffsetChanged(CefBrowser browser, double x, double y);
    }

    public abstract class CefLifeSpanHandler
    {
        protected internal virtual void OnAfterCreated(CefBrowser browser)
        {
        }

        protected internal virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefWindowOpenDisposition targetDisposition, bool userGesture, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref CefDictionaryValue extraInfo, ref bool noJavascriptAccess)
        {
            return false;
        }
    }

    public abstract class CefLoadHandler
    {
        protected internal virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
        }
    }

    public class CefWindowInfo
    {
        public bool Windowless { get; private set; }

        public static CefWindowInfo Create()
        {
            return new CefWindowInfo();
        }

        /// <summary>
        /// Only marks the info windowless: the parent handle and the transparent flag are dropped,
        /// whereas CefGlue's own CefWindowInfo stores both for the browser it creates.
        /// </summary>
        public void SetAsWindowless(IntPtr parentHandle, bool transparent)
        {
            Windowless = true;
        }
    }

    public struct CefRectangle
    {
        public int X, Y, Width, Height;

        public CefRectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// Only View is defined here; CefGlue also has Popup, for the popup widget layer.
    /// </summary>
    public enum CefPaintElementType
    {
        View
    }

    public enum CefWindowOpenDisposition
    {
        NewPopup
    }

    public struct CefRange
    {
    }

    public class CefBrowserSettings
    {
    }

    public class CefPopupFeatures
    {
    }

    public class CefDictionaryValue
    {
    }

    public class CefScreenInfo
    {
    }

    public class CefAccessibilityHandler
    {
    }
}
