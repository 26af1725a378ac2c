/*
 * Fixes the off-screen view at the size given on construction, records each painted frame's size,
 * and copies its pixel buffer into the texture writer. The remaining render callbacks are left
 * empty or return defaults.
 */
using System;
using Xilium.CefGlue;

namespace FentaVia
{
    class CefRenderEvents : CefRenderHandler
    {
        private readonly int windowHeight;
        private readonly int windowWidth;
        public int CurrentWidth = 0;
        public int CurrentHeight = 0;
        /// <summary>
        /// This is set after construction through CefClient.SetTextureWriter, and frames painted
        /// while it is null are dropped.
        /// </summary>
        public TextureWriter TextureWriter = null;

        public CefRenderEvents(int windowWidth, int windowHeight)
        {
            this.windowWidth = windowWidth;
            this.windowHeight = windowHeight;
        }
        
        protected override void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] toBeRepainted, IntPtr buffer, int width, int height)
        {
            // CEF delivers 4 bytes per pixel (BGRA), so a 1024×768 frame is 1024 × 768 × 4 =
            // 3,145,728 bytes.
            int sizeInBytes = width * height * 4;
            CurrentWidth = width;
            CurrentHeight = height;
            if (TextureWriter != null)
                TextureWriter.WriteTexture(buffer, sizeInBytes);
        }
        protected override void GetViewRect(CefBrowser browser, out CefRectangle rect)
        {
            // CEF lays the page out in this rectangle, so view paints come at the constructor's
            // width and height.
            rect = new CefRectangle(0, 0, windowWidth, windowHeight);
        }

        protected override void OnAcceleratedPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr sharedHandle)
        {

        }

        protected override CefAccessibilityHandler GetAccessibilityHandler()
        {
            return null;
        }

        protected override void OnImeCompositionRangeChanged(CefBrowser browser, CefRange selectedRange, CefRectangle[] characterBounds)
        {

        }

        protected override bool GetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo)
        {
            // Returning false tells CEF the screen info was not filled in, so it uses its
            // defaults.
            return false;
        }

        protected override void OnPopupSize(CefBrowser browser, CefRectangle rect)
        {

        }

        protected override void OnScrollOffsetChanged(CefBrowser browser, double x, double y)
        {

        }

    }
}
