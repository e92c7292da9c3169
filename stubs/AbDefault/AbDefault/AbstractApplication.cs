// Stands in for the maker's library AbDefault: the application base that starts a program
// through the overrides of its App class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using AbCommons;
using AbCommons.Helper;
using AbCommons.Interfaces;
using AbCommons.Models;
using AbDefault.Model.TrialScreen;
using AbLanguage;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;

namespace AbDefault
{
    /// <summary>
    /// OnStartup creates, in this order: application information, log, settings, language; then
    /// routes unhandled exceptions to HandleException, runs AppInitialization and shows the window
    /// from CreateMainWindow. The program ends only through Shutdown.
    /// </summary>
    public abstract class AbstractApplication : Application
    {
        public static AppInformation AppInformation { get; private set; }

        public static IAbLog Log { get; private set; }

        public static ISettings Settings { get; private set; }

        public static LanguageManager Language { get; private set; }

        /// <summary>
        /// Controlled folder access is not handled by this build: a program that asks for it only
        /// gets ListExecutableForControlledFolderAccess written to the log.
        /// </summary>
        protected virtual bool IsAccessToControlledFolderEnabled => false;

        protected abstract AppInformation CreateAppInformation();

        /// <summary>
        /// Runs after the log exists, so it may log a bad settings file.
        /// </summary>
        protected abstract ISettings InitializeSettings(AppInformation appInformation);

        protected abstract void AppInitialization();

        /// <summary>
        /// The window is shown by the base; its position is restored from and kept in Settings.
        /// </summary>
        protected abstract Window CreateMainWindow();

        /// <summary>
        /// Receives the exceptions nobody caught, from any thread.
        /// </summary>
        protected abstract void HandleException(Exception ex);

        protected virtual IList<string> ListExecutableForControlledFolderAccess()
        {
            return new List<string>();
        }

        /// <summary>
        /// Null: no trial screen. The trial screen is not part of this build; a parameter is only
        /// logged.
        /// </summary>
        protected virtual TrialScreenParameter GetTrialScreenParameter()
        {
            return null;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The program moves MainWindow between its windows and shuts down by itself.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            AppInformation = CreateAppInformation();
            string logFile = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation),
                AppInformation.AppName + ".log");
            Log = new AbLog.Log(AppInformation.Title, AbCoreInfo.VersionFormatted, AbLogLevel.Debug, logFile, 200, 5120,
                -1, AppInformation.AppName, true, true);
            Settings = InitializeSettings(AppInformation);
            // App.xaml's resources exist by now: the generated Main ran InitializeComponent.
            Language = new LanguageManager(Resources);

            DispatcherUnhandledException += (sender, args) =>
            {
                args.Handled = true;
                HandleException(args.Exception);
            };
            // The process ends after this event; HandleException runs before that.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => HandleException((Exception)args.ExceptionObject);
            // Raised on the finalizer thread, which must not wait for a message box.
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                args.SetObserved();
                Dispatcher.BeginInvoke(new Action(() => HandleException(args.Exception)));
            };

            try
            {
                if (IsAccessToControlledFolderEnabled)
                {
                    Log.Info("Controlled folder access is not managed by this build; if Windows blocks writing, allow: "
                             + string.Join(", ", ListExecutableForControlledFolderAccess()));
                }

                Log.Info(GetTrialScreenParameter() == null
                    ? "No trial screen requested."
                    : "A trial screen was requested; this build shows none.");

                AppInitialization();

                Window window = CreateMainWindow();
                if (Settings.MainWindowLeft.HasValue && Settings.MainWindowTop.HasValue)
                {
                    window.Left = Settings.MainWindowLeft.Value;
                    window.Top = Settings.MainWindowTop.Value;
                }

                // The program moves MainWindow to other windows, so the handler keeps this one.
                window.Closing += (sender, args) =>
                {
                    // A minimised or maximised window keeps its normal position in RestoreBounds.
                    Point position = window.WindowState == WindowState.Normal
                        ? new Point(window.Left, window.Top)
                        : window.RestoreBounds.TopLeft;
                    Settings.MainWindowLeft = position.X;
                    Settings.MainWindowTop = position.Y;
                    Settings.Save();
                };

                MainWindow = window;
                window.Show();
            }
            catch (Exception ex)
            {
                // Without a window nothing could end the program, which waits for Shutdown.
                HandleException(ex);
                Shutdown(1);
            }
        }

        /// <summary>
        /// Windows closed after the main window (the webcam window, say) may still have changed the
        /// settings, so they are saved once more when all windows are closed.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Settings?.Save();
            base.OnExit(e);
        }
    }
}
