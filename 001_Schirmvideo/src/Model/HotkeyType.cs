/*
 * Defines the four hotkey kinds as static enumeration instances. Each has a numeric id, a name and
 * a language key for its label, and ScreenVideoHotKeyManager binds default key gestures to them.
 */
using AlvaTec.Models;

namespace Schirmvideo.Model;

public class HotkeyType : AlvaTecEnumeration {

    /// <summary>
    /// Protected, so instances come only from the static fields here or from subclasses.
    /// </summary>
    protected HotkeyType(int id, string name, string languageKey) : base(id, name, languageKey) { }

    public static HotkeyType ToggleWebcam = new(1, "ToggleWebcamKeyBinding", "Schirmvideo.ToggleWebcam");

    public static HotkeyType StartStopRecording = new(2, "StartStopRecordingKeyBinding",
        "Schirmvideo.Settings.Shortcuts.Event.StartStopRecording");

    public static HotkeyType ToggleRecording = new(3, nameof(ToggleRecording),
        "Schirmvideo.Settings.Shortcuts.Event.ToggleRecording");

    public static HotkeyType ToggleMiniCaptureWidget = new(4, "ToggleMiniCaptureWidgetWindow",
        "Schirmvideo.Settings.Shortcuts.Event.ToggleMiniCaptureWidget");
}
