/*
 * Exception type for screen-capture failures that keeps the underlying cause as the inner
 * exception.
 */
using System;

namespace Schirmvideo.Win32Api
{
    class ScreenCaptureException : Exception
    {
        public ScreenCaptureException(String message, Exception innerException) : base(message, innerException) { }
    }
}
