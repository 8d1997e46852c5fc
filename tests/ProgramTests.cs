/*
 * Runs Installer.exe as a separate Mono process with command-line arguments. The child gets its
 * own registry folder, and the tests check that registry and the captured standard output. A test
 * for the GUID rules, a test for the Program Files write check and a test for the HardwarePhone
 * setting run in-process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Installer.Classes.Local;
using Tools;
using Xunit;

namespace Tests
{
    //Installer.exe запускается под Mono, как его запускает пользователь, со своим реестром
    public class ProgramTests
    {
        /// <summary>
        /// It lives under Sandbox.Case, so each Reset deletes the child's registry along with the
        /// other case folders.
        /// </summary>
        private static readonly string ChildRegistry = Path.Combine(Sandbox.Case, "child-registry");

        private static string RunInstaller(string arguments)
        {
            var startInfo = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Installer.exe"), arguments))
            { UseShellExecute = false, RedirectStandardOutput = true };
            // The child gets its own file registry, separate from the test process registry set by
            // Sandbox.
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = ChildRegistry;
            using (var process = Process.Start(startInfo))
            {
                // Output is read to its end before waiting, so a full pipe cannot block the child.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        private static string ChildRegistryValues(params string[] keyPath)
        {
            // Mono stores each key as a folder with a values.xml file, so key names here are
            // written in lowercase.
            var path = Path.Combine(ChildRegistry, "LocalMachine", "software", "zalrerix");
            foreach (var key in keyPath) { path = Path.Combine(path, key); }
            return File.ReadAllText(Path.Combine(path, "values.xml"));
        }

        [Fact]
        public void UpdateUrl_WritesServiceUrlToRegistry()
        {
            Sandbox.Reset();
            RunInstaller("updateurl ftp://localhost:2121/");
            Assert.Contains(">ftp://localhost:2121/<", ChildRegistryValues("esworkplace", "common"));
        }

        [Fact]
        public void UpdaterFixGuid_WritesGuidRemakesShortcutsAndAsksMsiexecForComponents()
        {
            Sandbox.Reset();
            // msiexec is started without shell execute and inherits the redirected output, which
            // is why the package names are expected in the captured text.
            var output = RunInstaller("updater FixGuid");

            // Only the start of a lowercase GUID string value named install-guid is matched.
            Assert.Matches("\"install-guid\"\\s+type=\"string\">[0-9a-f]{8}-[0-9a-f]{4}-", ChildRegistryValues("install"));
            Assert.True(File.Exists(Sandbox.DesktopShortcut));
            Assert.True(File.Exists(Path.Combine(Sandbox.StartupDir, "УАРМ ОДПГ.url")));
            Assert.Contains("msxml6.msi", output);
            Assert.Contains("Hpshield.msi", output);
        }
    }

    public class RulesTests
    {
        [Fact]
        public void GuidFix_KeepsValidGuidAndReplacesBrokenOne()
        {
            Sandbox.Reset();
            var valid = Guid.NewGuid().ToString();
            RegistryWorker.InstallGuid = valid;
            GuidFixHelper.Fix();
            Assert.Equal(valid, RegistryWorker.InstallGuid);

            RegistryWorker.InstallGuid = "broken";
            GuidFixHelper.Fix();
            Guid guid;
            Assert.True(Guid.TryParse(RegistryWorker.InstallGuid, out guid));
        }

        [Fact]
        public void CanWriteToProgramFiles_FalseWhenFolderIsMissing()
        {
            Sandbox.Reset();
            Assert.True(FileSystemWorker.CanWriteToProgramFiles());
            // The test expects ProgramFilesDirPath to follow this variable, so pointing it at a
            // folder that does not exist makes the probe write fail.
            Environment.SetEnvironmentVariable("PROGRAMFILES", Path.Combine(Sandbox.Case, "missing"));
            Assert.False(FileSystemWorker.CanWriteToProgramFiles());
        }

        [Fact]
        public void HardwarePhone_ReadsBackWhatWasSet()
        {
            Sandbox.Reset();
            RegistryWorker.HardwarePhone = true;
            Assert.True(RegistryWorker.HardwarePhone);
            RegistryWorker.HardwarePhone = false;
            Assert.False(RegistryWorker.HardwarePhone);
        }
    }
}
