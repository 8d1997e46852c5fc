/*
 * Checks whether Program Files is writable by creating and deleting a probe file with a random
 * GUID name, so no existing file can be hit. Any failure in either step returns false; if only the
 * delete fails, the probe file stays.
 */
using System;
using System.IO;

namespace Tools
{
    public static class FileSystemWorker
    {
        public static bool CanWriteToProgramFiles()
        {
            //пробуем создать и удалить файл в Program Files
            try
            {
                var testFile = Path.Combine(EnvironmentWorker.ProgramFilesDirPath, Guid.NewGuid().ToString());
                File.WriteAllText(testFile, string.Empty);
                File.Delete(testFile);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
