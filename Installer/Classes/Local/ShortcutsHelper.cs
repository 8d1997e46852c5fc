/*
 * Creates and removes the workplace's shortcuts on the Desktop, in the Start Menu programs folder
 * and in its Startup folder. A continue-installation shortcut in Startup points at this
 * installer's own executable. Every shortcut is a plain Internet Shortcut text file. Every public
 * method reports success as a bool instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Tools;

namespace Installer.Classes.Local
{
    public static class ShortcutsHelper
    {
        private const string WorkplaceShortcutName = "УАРМ ОДПГ.url";
        private const string ContinueInstallationShortcutName = "Продолжение установки УАРМ ОДПГ.url";

        private static string DesktopDirPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Desktop); }
        }

        private static string ProgramsDirPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Start Menu", "Programs"); }
        }

        private static string StartupDirPath
        {
            get { return Path.Combine(ProgramsDirPath, "Startup"); }
        }

        private static string WorkplaceExePath
        {
            get { return Path.Combine(EnvironmentWorker.ProgramFilesVelvoVoEsWorkplaceDirPath, "ESWorkplace.exe"); }
        }

        public static bool CreateShortcuts()
        {
            // With &&, the Start Menu shortcut is not attempted when the Desktop one fails, and
            // false is returned.
            return CreateShortcut(DesktopDirPath, WorkplaceShortcutName, WorkplaceExePath)
                   && CreateShortcut(ProgramsDirPath, WorkplaceShortcutName, WorkplaceExePath);
        }

        public static bool RemoveShortcuts()
        {
            // Also short-circuits: if the Desktop file cannot be deleted, the Start Menu one is
            // left in place.
            return RemoveShortcut(DesktopDirPath, WorkplaceShortcutName)
                   && RemoveShortcut(ProgramsDirPath, WorkplaceShortcutName);
        }

        public static bool CreateAutorunShortcut()
        {
            return CreateShortcut(StartupDirPath, WorkplaceShortcutName, WorkplaceExePath);
        }

        public static bool RemoveAutorunShortcut()
        {
            return RemoveShortcut(StartupDirPath, WorkplaceShortcutName);
        }

        public static bool CreateContinueInstallationShortcut()
        {
            // Application.ExecutablePath is the running installer, so this shortcut relaunches the
            // installer at the next logon until it is removed.
            return CreateShortcut(StartupDirPath, ContinueInstallationShortcutName, Application.ExecutablePath);
        }

        public static bool RemoveContinueInstallationShortcut()
        {
            return RemoveShortcut(StartupDirPath, ContinueInstallationShortcutName);
        }

        private static bool CreateShortcut(string dirPath, string name, string targetPath)
        {
            //ярлык - файл Internet Shortcut со ссылкой file:/// на программу
            try
            {
                Directory.CreateDirectory(dirPath);
                File.WriteAllText(Path.Combine(dirPath, name),
                    string.Format("[InternetShortcut]\r\nURL={0}\r\n", new Uri(targetPath).AbsoluteUri));
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Any exception, including from Path.Combine on an invalid name, yields false rather than
        /// propagating.
        /// </summary>
        private static bool RemoveShortcut(string dirPath, string name)
        {
            //отсутствующий ярлык считается удаленным
            try
            {
                var shortcutPath = Path.Combine(dirPath, name);
                if (File.Exists(shortcutPath)) { File.Delete(shortcutPath); }
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
