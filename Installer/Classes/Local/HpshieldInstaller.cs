/*
 * Installs the msxml6 and Hpshield Windows Installer packages from the workplace folder, each
 * silently through msiexec. If the Hpshield executable already exists under Program Files, it is
 * started instead of being installed. Each install blocks until msiexec exits, and its exit code
 * is not read.
 */
using System.Diagnostics;
using System.IO;
using Tools;

namespace Installer.Classes.Local
{
    public static class HpshieldInstaller
    {
        private static string HpshieldExePath
        {
            get { return Path.Combine(EnvironmentWorker.ProgramFilesDirPath, "Hpshield", "Hpshield.exe"); }
        }

        public static void InstallMsxml()
        {
            InstallMsi(Path.Combine(EnvironmentWorker.ProgramFilesVelvoVoEsWorkplaceDirPath, "msxml6.msi"));
        }

        public static void InstallHpshieldOrRun()
        {
            //если Hpshield уже установлен - запускаем его, иначе устанавливаем
            if (File.Exists(HpshieldExePath))
            {
                // Hpshield is only launched here, not waited for, so the caller continues at once.
                Process.Start(HpshieldExePath);
                return;
            }

            InstallMsi(Path.Combine(EnvironmentWorker.ProgramFilesVelvoVoEsWorkplaceDirPath, "Hpshield.msi"));
        }

        private static void InstallMsi(string msiPath)
        {
            //тихая установка пакета через Windows Installer с ожиданием завершения
            var startInfo = new ProcessStartInfo("msiexec", string.Format("/i \"{0}\" /qn", msiPath)) { UseShellExecute = false };
            // Waiting keeps the caller's steps in order, so msxml6 has finished installing before
            // Hpshield's package is started.
            using (var process = Process.Start(startInfo)) { process.WaitForExit(); }
        }
    }
}
