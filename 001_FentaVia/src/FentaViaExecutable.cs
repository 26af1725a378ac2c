/*
 * Entry point for the off-screen browser process. It reads settings from an optional Base64
 * argument and hands control to CEF when started as a subprocess. Otherwise it initialises the
 * runtime and connects the browser to a shared texture and to incoming and outgoing event
 * channels. It then pumps messages and polls for events until the instance stops, and finally
 * disposes everything and shuts CEF down.
 */
using Renterix.Cef;
using System;
using System.IO;
using System.Windows.Forms;
using Xilium.CefGlue;

namespace FentaVia
{
    static class FentaViaExecutable
    {
        // set defaults that can be overriden later
        // should only be used for default tests
        static CefParameters parameters = new CefParameters
        {
            Width = 1024,
            Height = 768,
            InitialUrl = "https://www.startpage.example/",
            MemoryFileID = "MemoryFileID",
            CefEventRecieverID = "InSharedMemory",
            CefEventSenderID = "OutSharedMemory"
        };
        
        [STAThread]
        static int Main(string[] args)
        {
            if (!ParseCommandLineArguementsIntoParameters(args))
                return 0;
            // False means either that this is a CEF subprocess that has already run to completion,
            // or that setup threw; in both cases nothing more is done.
            if (!CefPreperation(args))
                return 0;
            try
            {
                // prepare communication in and out of the cef instance
                Cef cefInstanceWrapper = new Cef();
                cefInstanceWrapper.Initialise(parameters);
                TextureWriter textureWriter = new TextureWriter(parameters.MemoryFileID, parameters.TextureSize);
                CefEventReciever eventReciever = CefEventReciever.Create(parameters.CefEventRecieverID, 10000);
                CefEventSender eventSender = CefEventSender.Create(parameters.CefEventSenderID, 10000);
                CefAppInstance instance = new CefAppInstance(cefInstanceWrapper, textureWriter, eventReciever, eventSender);
                // wait for the instance to shut down
                while (instance.IsRunning)
                {
                    Application.DoEvents();
                    instance.CheckForEvents();
                }
                // dispose of all objects we created
                cefInstanceWrapper.Dispose();
                textureWriter.Dispose();
                eventReciever.Dispose();
                eventSender.Dispose();
            }
            catch { }
            // Collecting garbage and waiting for finalizers first lets released CEF object
            // wrappers be finalised before the runtime they refer to shuts down.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            CefRuntime.Shutdown();
            return 0;
        }

        static bool ParseCommandLineArguementsIntoParameters(string[] args)
        {
            try
            {
                // if we're passed an encoded string as the only command line argument, interpret it as b64 CefParameters
                var cefParameters = CefParameters.DecodeFromBase64(args[0]);
                if (cefParameters != null)
                    parameters = cefParameters;
            }
            catch { }
            return true;
        }

        static bool CefPreperation(string[] args)
        {
            try
            {
                // prepare the entry point 
                string entryDir = Directory.GetCurrentDirectory();
                string cefclient = Path.Combine(entryDir, "cefclient.exe");
                // prepare cef for action
                CefRuntime.Load(entryDir);
                CefMainArgs mainArgs = new CefMainArgs(args);
                CefApp app = new CefApp();
                // In the browser process this returns -1; in a CEF subprocess it runs that process
                // and returns its exit code, which is zero or more.
                int exitCode = CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);
                if (exitCode >= 0)
                    return false;
                // Windowless rendering makes CEF deliver frames through OnPaint instead of a
                // window, and subprocesses are launched from cefclient.exe in the working
                // directory.
                CefSettings settings = new CefSettings
                {
                    MultiThreadedMessageLoop = true, // dont change this or mayhem will ensue
                    WindowlessRenderingEnabled = true,
                    BrowserSubprocessPath = Path.Combine(entryDir, "cefclient.exe"),
                    FrameworkDirPath = entryDir,
                    ResourcesDirPath = entryDir,
                    LocalesDirPath = Path.Combine(entryDir, "locales"),
                    Locale = "en-US",
                    LogSeverity = CefLogSeverity.Error,
                    NoSandbox = true
                };
                CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);
            }
            catch
            {
                return false;
            }
            return true;
        }

    }
}
