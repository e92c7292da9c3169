/*
 * Registers a default key gesture for each of the four hotkey types through the base InitHotkey.
 * All defaults use Ctrl+Alt: W toggles the webcam, S starts or stops recording, P toggles
 * recording, and H toggles the mini capture widget.
 */
using AlvaTec;
using AlvaTec.Models;
using AbLog.Commons.Interfaces;
using System.Windows.Input;

namespace Schirmvideo.Model;

public class ScreenVideoHotKeyManager : AlvaTecManager {

    public ScreenVideoHotKeyManager(IAbLog log, AlvaTecSettings settings) : base(log, settings) {
        InitHotkey(HotkeyType.ToggleWebcam,
            new KeyGesture(Key.W, ModifierKeys.Control | ModifierKeys.Alt));

        InitHotkey(HotkeyType.StartStopRecording,
            new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Alt));

        InitHotkey(HotkeyType.ToggleRecording,
            new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Alt));

        InitHotkey(HotkeyType.ToggleMiniCaptureWidget,
            new KeyGesture(Key.H, ModifierKeys.Control | ModifierKeys.Alt));
    }
}
