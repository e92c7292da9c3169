using System.Globalization;

namespace Schirmvideo.Helper;

/// <summary>
/// Turns byte counts into readable strings using binary steps of 1024.
/// </summary>
public static class DataSizeHelper {
    private static readonly string[] _sizeSuffixes = ["B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB"];

    /// <summary>
    ///     Converts the bytes input to an human readable string with the expressions of the current culture.
    ///     Format: 523 MB, 43 GB, 34.45 GB
    /// </summary>
    /// <param name="byteSize">The byte size as long value.</param>
    /// <param name="allowedDecimals">How many decimals should be used to format the string.</param>
    /// <returns></returns>
    public static string ByteSizeToString(long byteSize, int allowedDecimals = 2, NumberFormatInfo formatInfo = null) {
        formatInfo = formatInfo ?? CultureInfo.CurrentCulture.NumberFormat;
        double size = byteSize;

        int i = 0;
        // Example: 1536 divided once gives 1.5 with suffix "KB", shown as "1.50 KB".
        while (size >= 1024 && i < _sizeSuffixes.Length) {
            size /= 1024;
            i++;
        }

        // Plain bytes are always whole numbers, so decimals are dropped, e.g. "523 B".
        if (i == 0) allowedDecimals = 0;

        return size.ToString(string.Format("F{0}", allowedDecimals), formatInfo) + " " + _sizeSuffixes[i];
    }
}
