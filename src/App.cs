/*
 * Sets up the WPF application at startup. The constructor fixes the thread culture to en-US, marks
 * the player as on its first run, deletes data.zip from the working directory, attaches an
 * assembly resolver and then starts the CefSharp browser. The resolver must be attached before
 * InitializeCefSharp runs, because that method's use of CefSharp types loads assemblies that sit
 * in an x64 or x86 subfolder. Failures are written to trace output and the log instead of being
 * thrown.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using DorreZo.Utils;
using System.IO;

namespace DorreZo
{
    public partial class App : Application
    {
        public App()
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                PlayerApp.Instance.IsFirstRun = true;

                FileUtils.Instance.DeleteFile(new DirectoryInfo(Environment.CurrentDirectory), "data.zip");

                // Attached before InitializeCefSharp so that the CefSharp assemblies it needs can
                // be found in the architecture folder.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Resolver);

                InitializeCefSharp();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine("Error in InitializeCefSharp 1" + exception.Message);
                Manager.LogManager.Instance.Log("Error in InitializeCefSharp 1" + exception.Message, 1);
            }

        }

        /// <summary>
        /// NoInlining keeps CefSharp types out of the constructor's JIT compilation, so they load
        /// only after Resolver is attached.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void InitializeCefSharp()
        {
            try
            {
                var settings = new CefSharp.Wpf.CefSettings();

                settings.CachePath = DorreZo.Utils.FileUtils.Instance.WebCacheDirectory.FullName;
                // The browser's native files sit in the x64/x86 subfolder beside the assemblies
                // that Resolver loads, where the dependency check, which looks in the application
                // folder, would not find them.
                settings.BrowserSubprocessPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Environment.Is64BitProcess ? "x64" : "x86", "CefSharp.BrowserSubprocess.exe");
                CefSharp.Cef.Initialize(settings, performDependencyCheck: false, browserProcessHandler: null);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine("Error in InitializeCefSharp 2" + exception.Message);
                Manager.LogManager.Instance.Log("Error in InitializeCefSharp 2" + exception.Message, 1);
            }

        }

        private static System.Reflection.Assembly Resolver(object sender, ResolveEventArgs args)
        {
            try
            {
                // Only CefSharp requests are handled here; other names fall through to null,
                // leaving the runtime's normal lookup result.
                if (args.Name.StartsWith("CefSharp"))
                {
                    // Keeps the simple name before the first comma, so "CefSharp.Core,
                    // Version=..." becomes "CefSharp.Core.dll".
                    string assemblyName = args.Name.Split(new[] { ',' }, 2)[0] + ".dll";
                    string archSpecificPath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, Environment.Is64BitProcess ? "x64" : "x86", assemblyName);

                    return File.Exists(archSpecificPath) ? System.Reflection.Assembly.LoadFile(archSpecificPath) : null;
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine("Error in InitializeCefSharp 3" + exception.Message);
                Manager.LogManager.Instance.Log("Error in InitializeCefSharp 3" + exception.Message, 1);
            }

            return null;
        }

    }
}
