/*
 * Checks whether a folder accepts new files by creating a randomly named probe file. The file is
 * deleted when its stream closes.
 */
using System;
using System.IO;

using AbDefault;

namespace Schirmvideo.Helper
{
    public static class FileAccessHelper
    {
        public static bool IsDirectoryWritable(string folderPath, bool throwIfFails = false)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                throw new ArgumentNullException(nameof(folderPath), "Empty folderPath parameter");
            }

            try
            {
                // DeleteOnClose removes the probe file when the using block disposes the stream,
                // so nothing is left behind.
                using (FileStream fs = File.Create(Path.Combine(folderPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                {
                }

                return true;
            }
            catch (Exception e)
            {
                // With throwIfFails, the original exception propagates. Otherwise a warning is
                // logged and false is returned.
                if (throwIfFails)
                {
                    throw;
                }

                AbstractApplication.Log?.Warn("Write test for directory " + folderPath + " failed.", e);
                return false;
            }
        }
    }
}
