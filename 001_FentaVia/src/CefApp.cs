/*
 * Adds Chromium command-line switches at browser start-up that turn off GPU use, smooth scrolling
 * and the various caches, and that hide scrollbars.
 */
using Xilium.CefGlue;

namespace FentaVia
{
    class CefApp : Xilium.CefGlue.CefApp
    {
        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine cmd)
        {
            // CEF passes an empty process type only for the main browser process, so renderer and
            // other subprocesses keep their default switches.
            if (string.IsNullOrEmpty(processType))
            {
                cmd.AppendSwitch("hide-scrollbars");
                cmd.AppendSwitch("disable-gpu");
                cmd.AppendSwitch("disable-gpu-compositing");
                cmd.AppendSwitch("enable-begin-frame-scheduling");
                cmd.AppendSwitch("disable-smooth-scrolling");
                cmd.AppendSwitch("disable-cache");
                cmd.AppendSwitch("disable-application-cache");
                cmd.AppendSwitch("disable-gpu-program-cache");
                cmd.AppendSwitch("disable-gpu-shader-disk-cache");
            }
        }
    }
}
