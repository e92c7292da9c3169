/*
 * Configures the application host for this screen-video program. It builds the app information
 * from the stored properties with fixed feature flags, lists the executables allowed into
 * controlled folders, and loads the JSON settings, falling back to defaults. AppInitialization
 * creates the shared hotkey, audio and video managers and the main view model, and points
 * Xabe.FFmpeg at the bundled binaries. CreateMainWindow writes to MainViewModel, so it depends on
 * AppInitialization having run first. Unhandled exceptions are logged and shown in a bug-report
 * popup.
 */
using AbBugReporter;
using AbCommons.Factories;
using AbCommons.Helper;
using AbCommons.Interfaces;
using AbCommons.Models;
using AbDefault;
using AbRegistration;
using Schirmvideo.Model;
using Schirmvideo.Properties;
using Schirmvideo.View.Windows;
using Schirmvideo.ViewModel.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Xabe.FFmpeg;

namespace Schirmvideo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : AbstractApplication
    {
        protected override Boolean IsAccessToControlledFolderEnabled => true;

        /// <summary>
        /// The `as` cast yields null if the base holds a settings object that is not a
        /// SettingsModel; InitializeSettings always supplies one.
        /// </summary>
        public static SettingsModel Settings => AbstractApplication.Settings as SettingsModel;

        public static ScreenVideoHotKeyManager HotkeyManager
        {
            get; private set;
        }

        public static AudioDeviceManager AudioDeviceManager
        {
            get; private set;
        }

        public static VideoDeviceManager VideoDeviceManager
        {
            get; private set;
        }

        public static MainViewModel MainViewModel
        {
            get; private set;
        }

        protected override AppInformation CreateAppInformation()
        {
            // The factory reads the stored properties, then the fixed feature flags overwrite
            // whatever it set.
            return EvaluateCompilerFeatureFlags(AppInformationFactory.Create(Schirmvideo.Properties.Settings.Default.Properties, null));
        }

        protected override IList<String> ListExecutableForControlledFolderAccess()
        {
            String appPath = ApplicationPathHelper.GetApplicationPath();
            // The app executable and both FFmpeg tools must be allowed, since all of them write
            // output files.
            String ffmpegPath = Path.Combine(appPath, "Assets", "FFmpeg");

            return new List<String>
            {
                Path.Combine(appPath, "SV.exe"),
                Path.Combine(ffmpegPath, "ffmpeg.exe"),
                Path.Combine(ffmpegPath, "ffprobe.exe")
            };
        }

        protected override AbDefault.Model.TrialScreen.TrialScreenParameter GetTrialScreenParameter()
        {
            return base.GetTrialScreenParameter();
        }

        protected override Window CreateMainWindow()
        {
            MainWindow mainWindow = new MainWindow();
            MainViewModel.MainWindow = mainWindow;

            // A null saved left position means no window placement was stored, so the window is
            // centred instead.
            if (Settings?.MainWindowLeft is null)
            {
                mainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return mainWindow;
        }

        protected override ISettings InitializeSettings(AppInformation appInformation)
        {
            String jsonSettingsPath = ApplicationPathHelper.GetApplicationJsonSettingsPath(appInformation);
            // This default object, bound to the path, is returned when the file is missing, when
            // loading returns null, or when loading throws.
            SettingsModel settings = new SettingsModel(jsonSettingsPath);

            try
            {
                if (File.Exists(jsonSettingsPath))
                {
                    settings = SettingsModel.Load<SettingsModel>(jsonSettingsPath) ?? settings;
                }
            }
            catch (Exception ex)
            {
                // The error is logged but not rethrown, so a corrupt file makes the app start with
                // default settings.
                Log.Error(ex);
            }

            return settings;
        }

        protected override void AppInitialization()
        {
            // The hotkey manager is created first because MainViewModel takes it as a constructor
            // argument.
            HotkeyManager = new ScreenVideoHotKeyManager(Log, Settings);
            AudioDeviceManager = new AudioDeviceManager(Log);
            // The first start's scan has selected every device; later scans keep the user's choice.
            Settings.IsFirstStart = false;
            VideoDeviceManager = new VideoDeviceManager(Log);
            MainViewModel = new MainViewModel(HotkeyManager);

            // Xabe.FFmpeg looks for ffmpeg and ffprobe in this directory.
            FFbase.FFmpegDir = Path.Combine(ApplicationPathHelper.GetApplicationPath(), "Assets", "Ffmpeg");
        }

        /// <summary>
        /// Sets the purpose and feature switches to fixed values regardless of the stored
        /// properties.
        /// </summary>
        private static AppInformation EvaluateCompilerFeatureFlags(AppInformation appInformation)
        {
            appInformation.Purpose = Purpose.HOME;
            appInformation.Features.LiteRegistration = true;
            appInformation.Features.Advertisements = false;
            appInformation.Features.TipScreen = false;
            appInformation.Features.Expires = false;
            return appInformation;
        }

        protected override async void HandleException(Exception ex)
        {
            // Null-conditional access lets a report still be built when Log or Language is null.
            Log?.Error("UNHANDLED EXCEPTION: " + ex.ToString());

            BugReport bugReport = BugReporter.CreateBugReport(AppInformation, ex,
                Log?.FetchBufferedLogItems(),
                AbRegistrationFacade.GetUserEmail(),
                AbRegistrationFacade.GetUserId(),
                Language?.SelectedLanguage?.LanguageName,
                null);

            await BugReporter.ShowBugReporterPopup(bugReport, Log, true, true, true, true, false, null);
        }
    }
}
