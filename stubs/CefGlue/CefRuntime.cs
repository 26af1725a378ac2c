// Stand-in for Xilium.CefGlue (stubs/CefGlue): the CEF runtime, plain. No browser engine: there is
// one main process, and CEF's UI thread is a worker thread that runs the browser's tasks in order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Xilium.CefGlue
{
    public static class CefRuntime
    {
        static BlockingCollection<Action> tasks;

        /// <summary>
        /// Loads nothing in this stub, whereas CefGlue's Load finds the native CEF library and
        /// checks its version.
        /// </summary>
        public static void Load(string path)
        {
        }

        /// <summary>
        /// -1: this is the main process, never a subprocess.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            return -1;
        }

        /// <summary>
        /// Settings, args and sandbox info are ignored, so the worker always starts, while CEF
        /// starts its own UI thread only under MultiThreadedMessageLoop.
        /// </summary>
        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            application.OnBeforeCommandLineProcessing("", new CefCommandLine());
            var queue = new BlockingCollection<Action>();
            tasks = queue;
            new Thread(() =>
            {
                foreach (var task in queue.GetConsumingEnumerable())
                    task();
            }) { IsBackground = true, Name = "CEF UI" }.Start();
        }

        public static void Shutdown()
        {
            tasks?.CompleteAdding();
        }

        internal static void PostTask(Action task)
        {
            tasks.Add(task);
        }
    }

    public class CefMainArgs
    {
        public readonly string[] Args;

        public CefMainArgs(string[] args)
        {
            Args = args;
        }
    }

    public enum CefLogSeverity
    {
        Error
    }

    public class CefSettings
    {
        public bool MultiThreadedMessageLoop { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public string BrowserSubprocessPath { get; set; }
        public string FrameworkDirPath { get; set; }
        public string ResourcesDirPath { get; set; }
        public string LocalesDirPath { get; set; }
        public string Locale { get; set; }
        public CefLogSeverity LogSeverity { get; set; }
        public bool NoSandbox { get; set; }
    }

    public abstract class CefApp
    {
        protected internal virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
        }
    }

    public class CefCommandLine
    {
        public readonly List<string> Switches = new List<string>();

        public void AppendSwitch(string name)
        {
            Switches.Add(name);
        }
    }
}
