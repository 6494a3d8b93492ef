/*
 * Starts a WPF app that allows only one running instance and then shows a splash dialog followed
 * by the main window. Startup first tries to take a named mutex, picks an optional UI language
 * from marker files, and sets an explicit shutdown mode. It then subscribes to two global events
 * and shows the splash modally. The mutex is shared state that those event handlers release,
 * either to exit or to relaunch the executable after a short delay.
 */
using System;
using System.Windows;

namespace WpsGo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void MainFunction(SplashScreeWin splash)
        {
            try
            {
                // The window's constructor gets true whenever the splash did not end with
                // DialogResult true, which covers both false and null.
                MainWindow mainWindow = new MainWindow((splash.DialogResult != true));
                mainWindow.Show();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                WpsCommon.Logger.WriteLog("Startup", WpsCommon.LOG_LEVEL.ERROR, "Unhandled app error:\n" + ((ex != null) ? ex.ToString() : null));
                // Under explicit shutdown mode the app keeps running after a window fails, so it
                // must be ended here.
                Shutdown(-1);
            }
        }

        private void Application_OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // A zero timeout makes this a non-blocking test: it returns false at once when
                // another process holds the named mutex. An abandoned mutex throws instead, and
                // the catch below handles that.
                if (!mutex.WaitOne(TimeSpan.Zero, true))
                {
                    WpsCommon.Logger.WriteLog("Startup", WpsCommon.LOG_LEVEL.IMPOR, "Not getting mutex, will close.");
                    global::System.Windows.Application.Current.Shutdown(1);
                    return;
                }
                System.Globalization.CultureInfo overrideCulture = null;
                // The paths are relative, so they are looked up in the current working directory.
                // Only the first match in this order counts, so with both en.txt and ja.txt
                // present the language is en-US.
                if (System.IO.File.Exists("en.txt") || System.IO.File.Exists("en-US.txt"))
                    overrideCulture = new System.Globalization.CultureInfo("en-US");
                else if (System.IO.File.Exists("ja.txt") || System.IO.File.Exists("ja-JP.txt"))
                    overrideCulture = new System.Globalization.CultureInfo("ja-JP");
                else if (System.IO.File.Exists("zh-TW.txt"))
                    overrideCulture = new System.Globalization.CultureInfo("zh-TW");
                else if (System.IO.File.Exists("zh-CN.txt"))
                    overrideCulture = new System.Globalization.CultureInfo("zh-CN");
                else if (System.IO.File.Exists("de.txt") || System.IO.File.Exists("de-DE.txt"))
                    overrideCulture = new System.Globalization.CultureInfo("de-DE");
                else if (System.IO.File.Exists("es.txt") || System.IO.File.Exists("es-ES.txt"))
                    overrideCulture = new System.Globalization.CultureInfo("es-ES");
                else if (System.IO.File.Exists("fr.txt") || System.IO.File.Exists("fr-FR.txt"))
                    overrideCulture = new System.Globalization.CultureInfo("fr-FR");
                else if (System.IO.File.Exists("it.txt") || System.IO.File.Exists("it-IT.txt"))
                    overrideCulture = new System.Globalization.CultureInfo("it-IT");

                if (overrideCulture != null) {
                    // Only the UI culture changes; number and date formatting keep the system
                    // culture.
                    System.Globalization.CultureInfo.CurrentUICulture = overrideCulture;
                    WpsCommon.Logger.WriteLog("Startup", WpsCommon.LOG_LEVEL.IMPOR,
                        "Startup locale override: " + System.Globalization.CultureInfo.CurrentUICulture.Name);
                } else {
                    WpsCommon.Logger.WriteLog("Startup", WpsCommon.LOG_LEVEL.DEBUG,
                        "Startup locale: " + System.Globalization.CultureInfo.CurrentUICulture.Name);
                }
                // With this mode, closing the modal splash does not end the app before the main
                // window opens. The app exits only through explicit Shutdown calls.
                global::System.Windows.Application.Current.ShutdownMode = global::System.Windows.ShutdownMode.OnExplicitShutdown;
                GlobalEvent.OnFreeMutex += GlobalEvent_OnFreeMutex;
                GlobalEvent.OnFreeMutexAndRestart += GlobalEvent_OnFreeMutexAndRestart;

                SplashScreeWin splashScreeWin = new SplashScreeWin();
                splashScreeWin.ShowDialog();

                MainFunction(splashScreeWin);
            }
            catch (Exception ex)
            {
                WpsCommon.Logger.WriteLog("Startup", WpsCommon.LOG_LEVEL.ERROR, "Not getting mutex, error: " + ((ex != null) ? ex.ToString() : null));
                Shutdown(-1);
            }
        }

        private void GlobalEvent_OnFreeMutexAndRestart(object sender, EventArgs e)
        {
            // The mutex is released before the relaunch so the new instance can acquire it.
            mutex.ReleaseMutex();
            mutex.Dispose();
            global::System.Diagnostics.Process.Start(new global::System.Diagnostics.ProcessStartInfo
            {
                // choice with /T 1 and /D Y waits about one second and then answers Y by itself.
                // After that, START launches the entry assembly.
                Arguments = "/C choice /C Y /N /D Y /T 1 & START \"\" \"" + System.Reflection.Assembly.GetEntryAssembly().Location + "\"",
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            });
            System.Diagnostics.Process.GetCurrentProcess().Kill();
            Shutdown(0);
        }

        private void GlobalEvent_OnFreeMutex(object sender, EventArgs e)
        {
            mutex.ReleaseMutex();
            Shutdown(0);
        }

        /// <summary>
        /// The name is system-wide, so every instance opens the same mutex. The mutex is created at
        /// class initialization and requests initial ownership.
        /// </summary>
        private static readonly global::System.Threading.Mutex mutex = new global::System.Threading.Mutex(true, "{3BFDC284-7296-4538-9311-385DFEAB09A4}");
    }
}
