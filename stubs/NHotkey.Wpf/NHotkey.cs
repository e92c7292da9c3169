// Stands in for the NHotkey library: the event arguments and the exception of its hotkey manager.
namespace NHotkey {
    using System;

    public class HotkeyEventArgs : EventArgs {
        public HotkeyEventArgs(string name) {
            Name = name;
        }

        public string Name { get; }
    }

    public class HotkeyAlreadyRegisteredEventArgs : EventArgs {
        public HotkeyAlreadyRegisteredEventArgs(string name) {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    ///     Thrown when Windows refuses to register a hotkey; the inner exception carries the Win32 error.
    /// </summary>
    public class HotkeyAlreadyRegisteredException : Exception {
        public HotkeyAlreadyRegisteredException(string name, Exception inner)
            : base("The hotkey '" + name + "' could not be registered.", inner) {
            Name = name;
        }

        public string Name { get; }
    }
}
