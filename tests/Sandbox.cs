/*
 * Gives every test an isolated world. Environment variables for the temp, Program Files, Desktop
 * and config folders point into a per-case folder that Reset rebuilds, and the Mono registry lives
 * in a folder of its own. It also builds zip packages and fakes a running workplace process.
 * Parallel runs are disabled because all tests share these process-wide variables.
 */
using System;
using System.Diagnostics;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    //папки теста: временная, Program Files, рабочий стол и настройки пользователя; реестр Mono - в папке тестов
    internal static class Sandbox
    {
        /// <summary>
        /// A GUID in the name keeps concurrent test runs apart. Everything per test goes under
        /// Case.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid());
        public static readonly string Case = Path.Combine(Root, "case");

        static Sandbox()
        {
            // Set in the static constructor so the registry path is fixed before any registry
            // access through this class. It sits under Root, so Reset does not delete it.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        public static string StartupDir
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "Microsoft", "Windows", "Start Menu", "Programs", "Startup"); }
        }

        public static string DesktopShortcut
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR"), "УАРМ ОДПГ.url"); }
        }

        public static void Reset()
        {
            if (Directory.Exists(Case)) { Directory.Delete(Case, true); }
            SetFolder("TEMP", "temp");
            SetFolder("PROGRAMFILES", "pf");
            // Linux variable names are case-sensitive, so both spellings are set.
            SetFolder("ProgramFiles", "pf");
            SetFolder("XDG_DESKTOP_DIR", "desktop");
            SetFolder("XDG_CONFIG_HOME", "config");
            // The registry survives the folder wipe, so the installation keys are cleared
            // explicitly.
            RegistryWorker.RemoveInstallation();
        }

        private static void SetFolder(string variable, string name)
        {
            var path = Path.Combine(Case, name);
            Directory.CreateDirectory(path);
            Environment.SetEnvironmentVariable(variable, path);
        }

        //пакет: файлы (имя, текст) в папке topFolder внутри архива
        public static void MakeZip(string zipPath, string topFolder, params string[] namesAndTexts)
        {
            var stage = Path.Combine(Root, "stage-" + Guid.NewGuid());
            // Arguments come in name, text pairs, for example "a.txt", "x" writes a.txt containing
            // x. An odd count throws when reading i + 1.
            for (var i = 0; i < namesAndTexts.Length; i += 2)
            {
                var file = Path.Combine(stage, topFolder, namesAndTexts[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, namesAndTexts[i + 1]);
            }
            // The stage folder is zipped recursively with no filter, so topFolder becomes the
            // archive's top-level folder.
            new FastZip().CreateZip(zipPath, stage, true, null);
        }

        //процесс с именем ESWorkplace
        public static Process StartWorkplace()
        {
            var path = Path.Combine(Case, "ESWorkplace");
            // The copy is named ESWorkplace so a lookup by process name finds it. File.Copy throws
            // if the file exists, which Reset prevents.
            File.Copy("/bin/sleep", path);
            return Process.Start(path, "60");
        }
    }
}
