using DirectShowLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using AbLog.Commons.Interfaces;
using Schirmvideo.ViewModel.ViewModels;
using Timer = System.Windows.Forms.Timer;

namespace Schirmvideo.Model;

/// <summary>
/// Keeps AvailableVideoDevices in step with the DirectShow video input devices by polling every
/// five seconds.
/// </summary>
public class VideoDeviceManager : INotifyPropertyChanged {
    public delegate void VideoDeviceModelHandler(VideoDeviceModel model);

    #region MemberVariables

    private readonly IAbLog                                  _log;
    private          ObservableCollection<VideoDeviceModel> _availableVideoDevices = new();

    #endregion

    #region PublicMembers

    public ObservableCollection<VideoDeviceModel> AvailableVideoDevices {
        get { return _availableVideoDevices; }
        set {
            _availableVideoDevices = value;
            OnPropertyChanged();
        }
    }

    public bool Initialized { get; private set; }

    #endregion

    #region Events

    public event VideoDeviceModelHandler VideoDeviceSelectionChanged;
    public event EventHandler            InitialVideoDeviceCheckFinished;

    #endregion

    #region Constructors

    /// <summary>
    /// The first scan runs synchronously, so Initialized is already true when the constructor
    /// returns.
    /// </summary>
    public VideoDeviceManager(IAbLog log) {
        _log = log;

        InitializeVideoDevices();

        // A Windows Forms timer ticks on the thread that created it, so the scan runs on the UI
        // thread, where the collection is changed, as in the audio manager.
        Timer refreshTimer = new() {
            Interval = 5000
        };

        refreshTimer.Tick += (_, _) => { RefreshVideoDevices(); };

        refreshTimer.Start();
    }

    #endregion

    #region Methods

    /// <summary>
    ///     Returns true if the user has selected a webcam device.
    /// </summary>
    public bool DeviceSelected() { return AvailableVideoDevices.Any(x => x.IsSelected); }

    private void InitializeVideoDevices() { RefreshVideoDevices(true); }

    /// <summary>
    ///     Returns all available webcams.
    /// </summary>
    private static DsDevice[] GetVideoInputDevices() { return DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice); }

    /// <summary>
    ///     Synchronizes the available video input devices with the model.
    /// </summary>
    /// <param name="initialCheck">If true, the model is changed directly and the initial check is marked as finished.</param>
    private void RefreshVideoDevices(bool initialCheck = false) {
        // Devices whose name contains "capture" in any casing are skipped, so they are never
        // offered as webcams.
        List<DsDevice> devices = GetVideoInputDevices()
            .Where(x => !x.Name.ToLower().Contains("capture")).ToList();

        // Devices are matched by DevicePath, not by name, so two webcams with the same name stay
        // separate entries.
        HashSet<string> currentPaths = new(devices.Select(x => x.DevicePath));
        HashSet<string> knownPaths = new(AvailableVideoDevices.Select(x => x.VideoDevice.DevicePath));

        // New devices to add
        List<DsDevice> toAdd = devices.Where(x => !knownPaths.Contains(x.DevicePath)).ToList();

        // Old devices to remove
        List<VideoDeviceModel> toRemove = AvailableVideoDevices
            .Where(x => !currentPaths.Contains(x.VideoDevice.DevicePath)).ToList();

        // Add new devices
        foreach (var device in toAdd) {
            VideoDeviceModel model = new(device);
            model.PropertyChanged += ModelOnPropertyChanged;

            // During the initial check the collection is changed directly; later scans hand their
            // changes to the UI dispatcher, which applies them before the next tick.
            if (initialCheck) {
                AvailableVideoDevices.Add(model);
            } else {
                Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() => { AvailableVideoDevices.Add(model); }));
            }

            _log.Info("Found webcam device: " + model.Name);
        }

        // Remove old devices
        foreach (var model in toRemove) {
            // Unsubscribing keeps a removed model from raising selection changes.
            model.PropertyChanged -= ModelOnPropertyChanged;

            if (initialCheck) {
                AvailableVideoDevices.Remove(model);
            } else {
                Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() => { AvailableVideoDevices.Remove(model); }));
            }

            _log.Info("Removed webcam device: " + model.Name);
        }

        // Only the synchronous first scan raises the finished event, and it does so with a null
        // sender.
        if (initialCheck) {
            Initialized = true;
            InitialVideoDeviceCheckFinished?.Invoke(null, EventArgs.Empty);
        }
    }

    #endregion

    #region Eventhandling

    /// <summary>
    /// Forwards only IsSelected changes, so listeners learn which webcam was picked or dropped.
    /// </summary>
    private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs args) {
        if (args.PropertyName.Equals(nameof(VideoDeviceModel.IsSelected)))
            if (sender is VideoDeviceModel model)
                VideoDeviceSelectionChanged?.Invoke(model);
    }

    #endregion

    #region NotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
