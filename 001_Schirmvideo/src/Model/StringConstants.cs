/*
 * Directory name and file prefix used for encoding process logs.
 */
namespace Schirmvideo.Model
{
    public static class StringConstants
    {
        public const string EncodingProcessLogDirectoryName = "conversions";

        public const string EncodingProcessLogFilePrefix = "conversion_log";
    }
}
