/*
 * Backs a save dialog for a finished recording: it gathers the target folder and file name,
 * container extension, frame rate, resolution and quality profile, then hands an EncodingParams to
 * the main view model's EncoderViewModel to either re-encode or keep the recording. The
 * constructor wires the commands and Init fills the option lists, restores persisted choices and
 * proposes a timestamped target path. UpdateFilenames later points the dialog at a new source,
 * regenerates the path and refilters frame rates. _targetDirectory plus SelectedFile form the
 * target path, and the SelectedExtension and SelectedProfile setters rewrite the file name and the
 * frame rate and resolution as side effects.
 */
using Schirmvideo.Helper;
using Schirmvideo.Model;
using Schirmvideo.Properties;
using Schirmvideo.View.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbDefault;
using AbLog;
using Ookii.Dialogs.Wpf;

namespace Schirmvideo.ViewModel.ViewModels {
	public class SaveVideoWindowViewModel : BaseViewModel {
		private readonly MainViewModel _mainViewModel;

		/// <summary>
		/// Directory part of the target path; CanEncode enables the encode and keep commands only
		/// while this folder exists on disk.
		/// </summary>
		private string _targetDirectory;
		private string _selectedFile;
		private string _selectedExtension;
		private int _selectedFramesPerSecond;
		private EncodingResolution _selectedResolution;
		private VideoProfile _selectedProfile;

		private bool _showAdvancedSettings;
		private bool _showAudioSettings;
		private bool _shutdownComputer;
		/// <summary>
		/// Set only by UpdateFilenames; while empty, ResolveSourceFilePath falls back to the
		/// capture view model's current file path.
		/// </summary>
		private string _sourceFilePath;

		#region Properties

		public ObservableCollection<string> AvailableExtensions { get; private set; }
		public ObservableCollection<EncodingResolution> AvailableResolutions { get; private set; }
		public ObservableCollection<int> AvailableFramesPerSecond { get; private set; }
		public ObservableCollection<VideoProfile> AvailableProfiles { get; private set; }

		public ICommand EncodeCommand { get; set; }
		public ICommand KeepVideoCommand { get; set; }
		public ICommand SelectTargetFileCommand { get; set; }
		public ICommand TriggerAdvancedSettingsCommand { get; set; }
		public ICommand CancelCommand { get; set; }

		#region Settings

		private bool _keepAspectRatio = true;

		public bool ShutdownComputer {
			get => _shutdownComputer;
			set => SetProperty(ref _shutdownComputer, value);
		}

		public bool ShowAudioSettings {
			get => _showAudioSettings;
			set => SetProperty(ref _showAudioSettings, value);
		}

		public bool ShowAdvancedSettings {
			get => _showAdvancedSettings;
			set => SetProperty(ref _showAdvancedSettings, value);
		}

		public bool KeepAspectRatio {
			get => _keepAspectRatio;
			set => SetProperty(ref _keepAspectRatio, value);
		}

		public string SelectedExtension {
			get => _selectedExtension;
			set {
				// UpdateExtension runs even when the value is unchanged, swapping the extension of
				// SelectedFile, e.g. "clip.mkv" with ".mp4" selected becomes "clip.mp4".
				SetProperty(ref _selectedExtension, value);
				UpdateExtension();
			}
		}

		public string SelectedFile {
			get => _selectedFile;
			set => SetProperty(ref _selectedFile, value);
		}

		public VideoProfile SelectedProfile {
			get => _selectedProfile;
			set {
				SetProperty(ref _selectedProfile, value);
				// Overwrites frame rate and resolution with the profile's values, so callers that
				// want their own values must set them after the profile.
				UpdateProperties();
			}
		}

		public EncodingResolution SelectedResolution {
			get => _selectedResolution;
			set => SetProperty(ref _selectedResolution, value);
		}

		public int SelectedFramesPerSecond {
			get => _selectedFramesPerSecond;
			set => SetProperty(ref _selectedFramesPerSecond, value);
		}

		#endregion

		#endregion

		#region Constructor

		public SaveVideoWindowViewModel(MainViewModel mainViewModel) {
			_mainViewModel = mainViewModel;

			// The returned Task is discarded; EncodeAsync catches and logs its own exceptions.
			EncodeCommand = new RelayCommand(obj => { EncodeAsync(obj); }, CanEncode);
			KeepVideoCommand = new RelayCommand(obj => { KeepVideoAsync(obj); }, CanEncode);
			SelectTargetFileCommand = new RelayCommand(SelectTargetFile);
			TriggerAdvancedSettingsCommand = new RelayCommand(x => ShowAdvancedSettings = !ShowAdvancedSettings);
			CancelCommand = new RelayCommand(Cancel);

			Init();
		}

		#endregion

		#region Methods

		private void Init() {
			// The first entry is the default: LoadConversionSettings selects it and the save
			// dialog uses it as DefaultExt.
			AvailableExtensions = new ObservableCollection<string> { ".mkv", ".mp4", ".webm", ".wmv" };
			// Must run before profiles are loaded, because the SelectedProfile setter looks up
			// rates in AvailableFramesPerSecond.
			UpdateAvailableFramesPerSecond();
			AvailableResolutions = new ObservableCollection<EncodingResolution>(GenerateVideoResolutions());
			AvailableProfiles = new ObservableCollection<VideoProfile>(GenerateVideoProfiles());

			ShowAudioSettings = true;
			LoadConversionSettings();

			// SelectedExtension is already set by LoadConversionSettings here, so the proposed
			// name ends in the default extension.
			SetTargetFullPath(CreateDefaultFullPath());
		}

		private void UpdateAvailableFramesPerSecond() {
			var availableFps = new[] { 15, 24, 30, 45, 60 };
			var maxFrameRate = GetSourceVideoFrameRate();
			// Only rates up to the source rate are offered, e.g. a 30 fps source yields 15, 24,
			// 30; an unknown rate (0 or less) offers all five.
			var filteredFps = maxFrameRate > 0
				? availableFps.Where(fps => fps <= maxFrameRate)
				: availableFps.AsEnumerable();

			// The first call only creates the collection and leaves the selection alone; later
			// calls refill the same instance so bindings keep working.
			if(AvailableFramesPerSecond == null) {
				AvailableFramesPerSecond = new ObservableCollection<int>(filteredFps);
				return;
			} else {
				AvailableFramesPerSecond.Clear();
				foreach(var fps in filteredFps) {
					AvailableFramesPerSecond.Add(fps);
				}
			}

			// A selection no longer offered falls back to 30 if present, else the highest rate,
			// e.g. a 25 fps source leaves 15 and 24 and selects 24; an empty list gives 0.
			if(!AvailableFramesPerSecond.Contains(SelectedFramesPerSecond)) {
				SelectedFramesPerSecond = AvailableFramesPerSecond.Contains(30)
					? 30
					: AvailableFramesPerSecond.LastOrDefault();
			}
		}

		/// <summary>
		/// Tries three sources in turn: the probed rate of the source file, the rate of the last
		/// recording, then the configured recording rate. Probe errors are logged and fall through.
		/// </summary>
		private int GetSourceVideoFrameRate() {
			var sourcePath = ResolveSourceFilePath();
			if(!string.IsNullOrWhiteSpace(sourcePath) && File.Exists(sourcePath)) {
				try {
					var frameRate = FFmpegManager.TryGetFrameRate(AbstractApplication.Log, sourcePath);
					if(frameRate.HasValue) {
						return frameRate.Value;
					}
				}
				catch(Exception ex) {
					AbstractApplication.Log?.Warn($"Error while getting source video frame rate ({sourcePath})", ex);
				}
			}

			var lastRecordingFrameRate = _mainViewModel.CaptureViewModel.LastRecordingFrameRate;
			if(lastRecordingFrameRate > 0) {
				return lastRecordingFrameRate;
			}

			return App.Settings.RecordingFrameRate;
		}

		private void LoadConversionSettings() {
			ShowAdvancedSettings = App.Settings.UseAdvancedSettings;
			// An unknown stored key falls back to index 1, the medium profile (30 fps, 720p) in
			// GenerateVideoProfiles' order.
			SelectedProfile = AvailableProfiles.FirstOrDefault(x => x.Key == App.Settings.SelectedProfile) ?? AvailableProfiles[1];

			if(ShowAdvancedSettings) {
				SelectedExtension = AvailableExtensions[0];
				// FirstOrDefault yields 0 when the stored rate is not offered for this source,
				// which the next check replaces.
				SelectedFramesPerSecond = AvailableFramesPerSecond.FirstOrDefault(x => x == App.Settings.SelectedFps);
				if(SelectedFramesPerSecond == 0) {
					SelectedFramesPerSecond = AvailableFramesPerSecond.Contains(30)
						? 30
						: AvailableFramesPerSecond.LastOrDefault();
				}
				// A stored value missing from the list yields the enum's default value.
				SelectedResolution = AvailableResolutions.FirstOrDefault(x => x == App.Settings.SelectedResolution);
				KeepAspectRatio = App.Settings.SelectedKeepAspectRatio;
			} else {
				// In both branches the extension resets to the first entry; no stored extension is
				// restored.
				SelectedExtension = AvailableExtensions[0];
			}
		}

		/// <summary>
		/// Called only from EncodeAsync after the overwrite check, so cancelling or keeping a video
		/// does not persist these choices.
		/// </summary>
		private void SaveConversionSettings() {
			App.Settings.UseAdvancedSettings = ShowAdvancedSettings;
			App.Settings.SelectedProfile = SelectedProfile.Key;
			App.Settings.SelectedFps = SelectedFramesPerSecond;
			App.Settings.SelectedResolution = SelectedResolution;
			App.Settings.SelectedKeepAspectRatio = KeepAspectRatio;
		}

		/// <summary>
		/// An empty argument falls back to the capture file path; if that is empty too, nothing
		/// changes. Otherwise a fresh timestamped target is proposed and frame rates are refiltered
		/// for the new source.
		/// </summary>
		public void UpdateFilenames(string sourceFilePath) {
			if(string.IsNullOrWhiteSpace(sourceFilePath)) {
				sourceFilePath = _mainViewModel.CaptureViewModel.CaptureFilePath;
			}
			if(string.IsNullOrWhiteSpace(sourceFilePath)) {
				return;
			}

			_sourceFilePath = sourceFilePath;
			SetTargetFullPath(CreateDefaultFullPath());
			UpdateAvailableFramesPerSecond();
		}

		private string ResolveSourceFilePath() {
			if(!string.IsNullOrWhiteSpace(_sourceFilePath)) {
				return _sourceFilePath;
			}
			return _mainViewModel.CaptureViewModel.CaptureFilePath;
		}

		private void SelectTargetFile(object obj) {
			var dlg = new VistaSaveFileDialog();
			// Preseeds the dialog with the current target; cancelling the dialog leaves the target
			// unchanged.
			if(!string.IsNullOrWhiteSpace(_targetDirectory) && !string.IsNullOrWhiteSpace(SelectedFile)) {
				dlg.FileName = Path.Combine(_targetDirectory, SelectedFile);
			}
			dlg.Filter = CompileFilterString();
			dlg.DefaultExt = AvailableExtensions[0];
			if(!dlg.ShowDialog().GetValueOrDefault()) {
				return;
			}
			SetTargetFullPath(dlg.FileName);
		}

		private void SetTargetFullPath(string fullPath) {
			if(string.IsNullOrWhiteSpace(fullPath)) {
				return;
			}

			_targetDirectory = Path.GetDirectoryName(fullPath);
			SelectedFile = Path.GetFileName(fullPath);
			var extension = Path.GetExtension(SelectedFile).ToLower();
			// The extension is lowercased first, so "clip.MP4" selects ".mp4". An unknown
			// extension is replaced by the current one, e.g. "clip.avi" becomes "clip.mkv" with
			// ".mkv" selected, and "clip" becomes "clip.mkv".
			if(AvailableExtensions.Any(x => x.Equals(extension))) {
				SelectedExtension = extension;
			} else {
				UpdateExtension();
			}
		}

		private string CreateDefaultFullPath() {
			// The timestamp has one-second resolution, so two paths made within the same second
			// collide.
			var fileName = $"{Settings.Default.AppName}_{DateTime.Now:dd-MM-yyyy_HH-mm-ss}{SelectedExtension}";
			return Path.Combine(_mainViewModel.SettingsViewModel.OutputFolder, fileName);
		}

		private void UpdateExtension() {
			// During Init the first SelectedExtension assignment arrives before any target exists,
			// so this returns early.
			if(string.IsNullOrWhiteSpace(_targetDirectory) || string.IsNullOrWhiteSpace(SelectedFile)) {
				return;
			}

			var currentExtension = Path.GetExtension(SelectedFile).ToLower();
			if(SelectedExtension.Equals(currentExtension.ToLower())) {
				return;
			}

			var fileName = Path.GetFileNameWithoutExtension(SelectedFile);
			SelectedFile = fileName + SelectedExtension;
		}

		private string CompileFilterString() {
			string filter = "";
			// Each extension is both label and pattern, e.g. "*.mkv|*.mkv|*.mp4|*.mp4|...".
			foreach(var extension in AvailableExtensions) {
				if(!string.IsNullOrWhiteSpace(filter)) {
					filter += "|";
				}

				var extString = "*" + extension;
				filter += extString + "|" + extString;
			}

			return filter;
		}

		private void UpdateProperties() {
			if(SelectedProfile == null) {
				return;
			}

			// A profile rate above the source maximum falls back to the highest offered rate, e.g.
			// High (60) on a 30 fps source selects 30. With no rate offered (a source below 15
			// fps) it is 0, as in UpdateAvailableFramesPerSecond.
			SelectedFramesPerSecond = AvailableFramesPerSecond.Contains(SelectedProfile.FramesPerSecond) ? AvailableFramesPerSecond.FirstOrDefault(x => x == SelectedProfile.FramesPerSecond) : AvailableFramesPerSecond.DefaultIfEmpty().Max();
			// Every enum member is in AvailableResolutions, so a profile resolution is always
			// found.
			SelectedResolution = AvailableResolutions.FirstOrDefault(x => x == SelectedProfile.Resolution);
		}

		public static List<VideoProfile> GenerateVideoProfiles() {
			var low = new VideoProfile("Schirmvideo.Low", 15, EncodingResolution.P480);
			var medium = new VideoProfile("Schirmvideo.Medium", 30, EncodingResolution.P720);
			var high = new VideoProfile("Schirmvideo.High", 60, EncodingResolution.P1080);
			var ultra = new VideoProfile("Schirmvideo.Ultra", 60, EncodingResolution._4K);
			var custom = new VideoProfile("Schirmvideo.Custom", 60, EncodingResolution.Original);

			// Order matters: LoadConversionSettings uses index 1 as its fallback profile.
			return new List<VideoProfile>(new[] {
				low, medium, high, ultra, custom
			});
		}

		private List<EncodingResolution> GenerateVideoResolutions() {
			// Lists every EncodingResolution member in declaration order.
			return Enum.GetValues(typeof(EncodingResolution)).Cast<EncodingResolution>().ToList();
		}

		private bool CanEncode(object obj) {
			// Checks only the folder; the file name is not validated here.
			return Directory.Exists(_targetDirectory);
		}

		/// <summary>
		/// On failure logs the path and shows a translated error box before returning false.
		/// </summary>
		private bool ValidateSourceFileExists(string sourceFilePath) {
			if(string.IsNullOrWhiteSpace(sourceFilePath) || !File.Exists(sourceFilePath)) {
				AbstractApplication.Log?.Error($"Recorded video file could not be located: '{sourceFilePath}'");
				var title = AbstractApplication.Language.GetTranslation("Schirmvideo.Error");
				MessageBox.Show(AbstractApplication.Language.GetTranslation("Schirmvideo.ErrorWhileSaving"), title, MessageBoxButton.OK);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Order: overwrite is confirmed first, then settings are saved, then the source is
		/// checked, so settings persist even when the source turns out to be missing.
		/// </summary>
		private async Task EncodeAsync(object obj) {
			try {
				var fullPath = Path.Combine(_targetDirectory, SelectedFile);
				if(!ConfirmOverwrite(obj, fullPath)) {
					return;
				}

				SaveConversionSettings();

				var sourceFilePath = ResolveSourceFilePath();
				if(!ValidateSourceFileExists(sourceFilePath)) {
					return;
				}

				var encodingParams = new EncodingParams {
					InputPath = sourceFilePath,
					OutputDirectory = _targetDirectory,
					OutputFileName = SelectedFile,
					Resolution = SelectedResolution,
					FramesPerSecond = SelectedFramesPerSecond,
					KeepAspectRatio = KeepAspectRatio,
					ShutdownComputer = ShutdownComputer,
					Extension = SelectedExtension,
					ApplyWaterMark = false
				};

				AbstractApplication.Log.Info("Start encoding with \n" + encodingParams);

				_mainViewModel.EncoderViewModel.EncodingParams = encodingParams;
				// Passes false to StartEncodingAsync.
				await _mainViewModel.EncoderViewModel.StartEncodingAsync(false);
			}
			catch(Exception e) {
				AbstractApplication.Log?.Error("Error while starting encoding.", e);
			}
		}

		/// <summary>
		/// Unlike EncodeAsync, the source is validated first because its extension is needed to
		/// build the target name.
		/// </summary>
		private async Task KeepVideoAsync(object obj) {
			try {
				var sourceFilePath = ResolveSourceFilePath();
				if(!ValidateSourceFileExists(sourceFilePath)) {
					return;
				}

				var sourceExtension = Path.GetExtension(sourceFilePath);
				if(!string.IsNullOrWhiteSpace(sourceExtension)) {
					// The target takes the source's extension, e.g. "clip.mkv" becomes "clip.mp4"
					// for an .mp4 recording.
					SelectedFile = Path.ChangeExtension(SelectedFile, sourceExtension);
				}

				var fullPath = Path.Combine(_targetDirectory, SelectedFile);
				if(!ConfirmOverwrite(obj, fullPath)) {
					return;
				}

				// Resolution and aspect ratio are fixed to Original and true; the user's choices
				// for these are not used on this path.
				_mainViewModel.EncoderViewModel.EncodingParams = new EncodingParams {
					InputPath = sourceFilePath,
					OutputDirectory = _targetDirectory,
					OutputFileName = SelectedFile,
					Resolution = EncodingResolution.Original,
					KeepAspectRatio = true,
					FramesPerSecond = SelectedFramesPerSecond,
					Extension = SelectedExtension,
					ShutdownComputer = ShutdownComputer,
					ApplyWaterMark = false
				};

				await _mainViewModel.EncoderViewModel.KeepVideoAsync();
			}
			catch(Exception e) {
				AbstractApplication.Log?.Error("Error while keeping video.", e);
			}
		}

		private bool ConfirmOverwrite(object obj, string fullPath) {
			// No prompt when the file is absent or the user chose not to be asked again.
			if(!File.Exists(fullPath) || _mainViewModel.IsFileAlreadyExistsDoNotAskAgainSelected) {
				return true;
			}

			// The command parameter is expected to be the save window; any other value centres the
			// prompt on screen instead.
			var owner = obj as SaveVideoWindow;
			var window = new FileAlreadyExistsWindow {
				DataContext = new FileAlreadyExistsWindowViewModel(_mainViewModel, fullPath)
			};
			if(owner != null) {
				window.Owner = owner;
				window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			} else {
				window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}

			// A null dialog result counts as consent to overwrite.
			return window.ShowDialog() ?? true;
		}

		private void Cancel(object obj) {
			// Hands the owning window and the resolved source path to the main view model.
			_mainViewModel.RequestCancelEncoding(obj as Window, ResolveSourceFilePath());
		}

		#endregion
	}
}
