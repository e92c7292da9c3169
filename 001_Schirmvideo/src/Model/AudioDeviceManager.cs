/*
 * Keeps a live list of active audio endpoints, both capture and render, in step with the system.
 * The constructor does the first scan directly and then polls every 5 seconds. Each newly seen
 * endpoint is wrapped in an AudioDeviceModel, marked DirectShow-compatible when its friendly name
 * matches a DirectShow audio input device, and watched so that changes to its IsSelected flag are
 * passed on through AudioDeviceSelectionChanged. Endpoints that disappear are unhooked and
 * dropped. After the first scan, every change to the collection is queued on the WPF dispatcher.
 */
using DirectShowLib;
using NAudio.CoreAudioApi;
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

public class AudioDeviceManager : INotifyPropertyChanged {
    /// <summary>
    /// Signature of AudioDeviceSelectionChanged; the argument is the model whose IsSelected
    /// property changed.
    /// </summary>
    public delegate void AudioDeviceModelHandler(AudioDeviceModel model);

    #region MemberVariables

    private readonly IAbLog                                _log;
    /// <summary>
    /// Refreshes add and remove items in place. The setter swaps the whole collection and raises
    /// PropertyChanged, and the next refresh compares against whichever collection is current.
    /// </summary>
    private          ObservableCollection<AudioDeviceModel> _availableAudioDevices = new();

    #endregion

    #region PublicMembers

    public ObservableCollection<AudioDeviceModel> AvailableAudioDevices {
        get { return _availableAudioDevices; }
        set {
            _availableAudioDevices = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// A plain field filled once in the constructor, so replacing it raises no change notification.
    /// </summary>
    public ObservableCollection<int> AvailableAudioBitrates;
    #endregion

    #region Events

    public event AudioDeviceModelHandler AudioDeviceSelectionChanged;

    #endregion

    #region Constructors

    public AudioDeviceManager(IAbLog log) {
        _log = log;

        AvailableAudioBitrates = new ObservableCollection<int> { 64, 128, 192, 384 };

        // The first scan runs before the timer starts, so the list is already filled when the
        // constructor returns.
        InitializeAudioDevices();

        // A Windows Forms timer raises Tick on the thread that created it, so polling stays on
        // that thread at 5000 ms intervals.
        Timer refreshTimer = new() {
            Interval = 5000
        };

        // Ticks use the default init=false, so later changes to the collection go through the
        // dispatcher.
        refreshTimer.Tick += (_, _) => { RefreshAudioDevices(); };

        refreshTimer.Start();
    }

    #endregion

    #region Methods

    /// <summary>
    ///     Returns true if at least one device exists.
    /// </summary>
    /// <param name="category">The category to check.</param>
    /// <returns></returns>
    public bool DevicesExisting(DataFlow category) { return App.AudioDeviceManager.AvailableAudioDevices.Any(x => x.Category == category); }

    /// <summary>
    ///     Returns true if at least one device was selected.
    /// </summary>
    /// <param name="category">The category to check.</param>
    /// <returns></returns>
    public bool DevicesSelected(DataFlow category) {
        // Like DevicesExisting, this reads the list of App.AudioDeviceManager and matches on
        // DataFlow, so Capture and Render devices are counted apart.
        return App.AudioDeviceManager.AvailableAudioDevices.Any(x => x.Category == category && x.IsSelected);
    }

    /// <summary>
    ///     Initializes the audio devices.
    /// </summary>
    private void InitializeAudioDevices() { RefreshAudioDevices(true); }

    /// <summary>
    ///     Gets the user friendly names of all Directshow compatible audio input devices.
    /// </summary>
    /// <returns></returns>
    private static HashSet<string> GetDirectShowAudioDeviceNames() {
        // Duplicate friendly names collapse into one entry of the set.
        try {
            return [.. DsDevice.GetDevicesOfCat(FilterCategory.AudioInputDevice).Select(x => x.Name)];
        } catch {
            // On any failure the set is empty, and every new device is then marked not
            // DirectShow-compatible instead of the scan failing.
            return new HashSet<string>();
        }
    }

    /// <summary>
    ///     Synchronizes the active audio devices with the model.
    /// </summary>
    /// <param name="init">
    ///     If true, the model is changed directly instead of through the dispatcher.
    /// </param>
    private void RefreshAudioDevices(bool init = false) {
        using MMDeviceEnumerator enumerator = new();
        // DataFlow.All with DeviceState.Active lists microphones and playback endpoints together
        // and leaves out disabled or unplugged ones.
        List<MMDevice> devices = [ .. enumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active)];

        HashSet<string> directShowNames = GetDirectShowAudioDeviceNames();

        // Devices are matched by endpoint ID, not by friendly name, so two devices that share a
        // name are still kept apart.
        HashSet<string> currentIds = new(devices.Select(x => x.ID));
        HashSet<string> knownIds = new(AvailableAudioDevices.Select(x => x.AudioDevice.ID));

        // New devices to add
        List<MMDevice> toAdd = devices.Where(x => !knownIds.Contains(x.ID)).ToList();

        // A device already listed keeps its earlier wrapper, so the one made by this scan is
        // released.
        foreach (var device in devices.Except(toAdd))
            device.Dispose();

        // Old devices to remove
        List<AudioDeviceModel> toRemove = AvailableAudioDevices.Where(x => !currentIds.Contains(x.AudioDevice.ID)).ToList();

        // Add new devices
        foreach (var device in toAdd) {
            // The model keeps the MMDevice from this scan; only wrappers of already known devices
            // are disposed above.
            AudioDeviceModel model = new() {
                AudioDevice = device,
                Category = device.DataFlow,
                IsSelected = false,
                Name = device.FriendlyName,
                IsDirectShowCompatible = directShowNames.Contains(device.FriendlyName)
            };

            // Attached before IsSelected can change, so selection changes on this model reach
            // AudioDeviceSelectionChanged.
            model.PropertyChanged += ModelOnPropertyChanged;

            // While IsFirstStart is true, every device found is preselected, including devices
            // found by later refreshes.
            if (App.Settings.IsFirstStart)
                model.IsSelected = true;

            if (init) {
                AvailableAudioDevices.Add(model);
                _log.Info("Found audio device: " + model.Name);
            } else {
                // BeginInvoke only queues the add. The model shows up in AvailableAudioDevices
                // once the dispatcher runs it.
                Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() => {
                    AvailableAudioDevices.Add(model);
                    _log.Info("Found audio device: " + model.Name);
                }));
            }
        }

        // Remove old devices
        foreach (var model in toRemove) {
            // Detached so that a removed model no longer raises selection events.
            model.PropertyChanged -= ModelOnPropertyChanged;

            if (init) {
                AvailableAudioDevices.Remove(model);
                _log.Info("Removed audio device: " + model.Name);
            } else {
                Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() => {
                    AvailableAudioDevices.Remove(model);
                    _log.Info("Removed audio device: " + model.Name);
                }));
            }
        }
    }

    #endregion

    #region Eventhandling

    private void ModelOnPropertyChanged(object sender, PropertyChangedEventArgs args) {
        // Only IsSelected changes are passed on, and only when the sender is an AudioDeviceModel.
        if (args.PropertyName.Equals(nameof(AudioDeviceModel.IsSelected)))
            if (sender is AudioDeviceModel model)
                AudioDeviceSelectionChanged?.Invoke(model);
    }

    #endregion

    #region NotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the caller, e.g. "AvailableAudioDevices" when called from that
    /// setter.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
