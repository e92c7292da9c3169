/*
 * Bit flags for encoding outcomes, so values such as Error and NoSpaceLeft can combine.
 */
using System;

namespace Schirmvideo.Model
{
    [Flags]
    public enum EncodingResult
    {
        None    = 0x0,
        Success = 0x1,
        Cancelled = 0x2,
        Error = 0x4,
        NoSpaceLeft = 0x100
    }
}
