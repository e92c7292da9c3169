/*
 * Event data that carries the text message of a screen-recorder error.
 */
using System;

namespace Schirmvideo.Win32Api
{
    public class ScreenRecorderErrorEventArgs : EventArgs
    {
        public String Message { get; }

        public ScreenRecorderErrorEventArgs(String message)
        {
            Message = message;
        }
    }
}
