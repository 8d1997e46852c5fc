/*
 * Builds install paths from environment variables: the Program Files root, then the ZalreRix
 * folder under it, and that folder's Update and EsWorkplace subfolders. Every property recomputes
 * its path on each read, and nothing is cached.
 */
using System;
using System.IO;

namespace Tools
{
    public static class EnvironmentWorker
    {
        public static string ProgramFilesDirPath
        {
            get
            {
                var x86 = Environment.GetEnvironmentVariable("PROGRAMFILES(x86)");
                var programFiles = Environment.GetEnvironmentVariable("PROGRAMFILES");

                // The x86 folder wins whenever its variable is set and non-empty; otherwise
                // PROGRAMFILES is used.
                if (!string.IsNullOrEmpty(x86)) { return x86; }
                return programFiles;
                    
            }
        }

        public static string ProgramFilesVelvoVoDirPath
        {
            get { return Path.Combine(ProgramFilesDirPath, Constants.EsFolderName); }
        }

        public static string ProgramFilesVelvoVoUpdateDirPath
        {
            get { return Path.Combine(ProgramFilesVelvoVoDirPath, Constants.EsUpdateForlder); }
        }

        public static string ProgramFilesVelvoVoEsWorkplaceDirPath
        {
            get { return Path.Combine(ProgramFilesVelvoVoDirPath, Constants.EsWorkplaceForlder); }
        }

        public static string TempFolder
        {
            // An unset TEMP gives an empty string instead of null.
            get { return Environment.GetEnvironmentVariable("TEMP") ?? ""; }
        }
    }
}
