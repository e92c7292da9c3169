// Stands in for NHotkey.Wpf's HotkeyManager: named system-wide hotkeys through user32 RegisterHotKey.
namespace NHotkey.Wpf {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Input;
    using System.Windows.Interop;

    public class HotkeyManager {
        private const int WmHotkey = 0x0312;

        // Created on first use, so the message window belongs to the thread (the UI thread) that
        // registers the hotkeys; RegisterHotKey refuses windows of other threads.
        private static readonly Lazy<HotkeyManager> _current = new Lazy<HotkeyManager>(() => new HotkeyManager());

        /// <summary>
        /// Every name ever used, in order of first use; the hotkey id of a name is its index + 1.
        /// </summary>
        private readonly List<string> _names = new List<string>();
        /// <summary>
        /// Handlers of the names that are registered at present; a handler may be null.
        /// </summary>
        private readonly Dictionary<string, EventHandler<HotkeyEventArgs>> _handlers = new Dictionary<string, EventHandler<HotkeyEventArgs>>();
        private readonly HwndSource _source;

        private HotkeyManager() {
            // A message-only window (parent HWND_MESSAGE) receives WM_HOTKEY.
            _source = new HwndSource(new HwndSourceParameters("NHotkey") {
                ParentWindow = new IntPtr(-3),
                HwndSourceHook = HandleMessage
            });
        }

        public static HotkeyManager Current => _current.Value;

        public static event EventHandler<HotkeyAlreadyRegisteredEventArgs> HotkeyAlreadyRegistered;

        /// <summary>
        ///     Registers the key combination under the name, replacing an earlier registration of that name.
        ///     When Windows refuses it, HotkeyAlreadyRegistered is raised and HotkeyAlreadyRegisteredException thrown.
        /// </summary>
        public void AddOrReplace(string name, Key key, ModifierKeys modifiers, EventHandler<HotkeyEventArgs> handler) {
            Remove(name);
            if (!_names.Contains(name)) {
                _names.Add(name);
            }

            // ModifierKeys Alt, Control, Shift and Windows have the values of MOD_ALT, MOD_CONTROL,
            // MOD_SHIFT and MOD_WIN (1, 2, 4, 8).
            if (!RegisterHotKey(_source.Handle, _names.IndexOf(name) + 1, (uint)modifiers, (uint)KeyInterop.VirtualKeyFromKey(key))) {
                var error = new Win32Exception(Marshal.GetLastWin32Error());
                HotkeyAlreadyRegistered?.Invoke(this, new HotkeyAlreadyRegisteredEventArgs(name));
                throw new HotkeyAlreadyRegisteredException(name, error);
            }

            _handlers[name] = handler;
        }

        /// <summary>
        ///     Unregisters the hotkey of that name; an unknown name is ignored.
        /// </summary>
        public void Remove(string name) {
            if (_handlers.Remove(name)) {
                UnregisterHotKey(_source.Handle, _names.IndexOf(name) + 1);
            }
        }

        private IntPtr HandleMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            if (msg == WmHotkey) {
                var name = _names[wParam.ToInt32() - 1];
                // A WM_HOTKEY still queued for a name removed meanwhile finds no handler and is dropped.
                if (_handlers.TryGetValue(name, out var handler)) {
                    handler?.Invoke(this, new HotkeyEventArgs(name));
                    handled = true;
                }
            }

            return IntPtr.Zero;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
