using System;
using System.IO;
using AbDefault;

namespace Schirmvideo.Helper;

/// <summary>
/// Looks up free space on the drive holding a given path.
/// </summary>
public static class DriveInfoHelper {
    /// <summary>
    ///     Gets the free disk space for a specific path (e.g from a directory, path variable or so) in bytes.
    /// </summary>
    /// <param name="path">Gets the drive where the path is located</param>
    public static long GetFreeSpaceBytes(string path) {
        try {
            DriveInfo driveInfo = new(path);

            return driveInfo.AvailableFreeSpace;
        } catch (Exception ex) {
            AbstractApplication.Log?.Warn("Failed to get free space for drive " + path + ".", ex);
            // -1 means unknown; callers must check for it before comparing it with a needed size.
            return -1;
        }
    }
}
