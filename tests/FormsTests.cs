/*
 * End-to-end tests of the install, uninstall and update dialogs, run against the Sandbox folders
 * and registry. Clicks are driven through PerformClick. Update tests share one local vsftpd server
 * serving an Upd_2.0.zip package.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Installer;
using Installer.Classes.Local;
using Installer.Roles.Uninstaller;
using Installer.Roles.Updater;
using Microsoft.Win32;
using Tools;
using Xunit;

namespace Tests
{
    public class InstallTests
    {
        [Fact]
        public void Install_PackageInTemp_InstallsAndNextStartShowsInstalledAlready()
        {
            Sandbox.Reset();
            // The archive holds a 1.0 folder with ESWorkplace.exe and sub/b.txt, which the asserts
            // below expect to find inside the workplace folder.
            Sandbox.MakeZip(Path.Combine(EnvironmentWorker.TempFolder, "Inst_1.0.zip"), "1.0", "ESWorkplace.exe", "exe", "sub/b.txt", "b");
            // Created in advance so the test can check that a successful install leaves only the
            // workplace shortcut in Startup.
            ShortcutsHelper.CreateContinueInstallationShortcut();

            using (var form = new InstallInitForm())
            {
                // Show makes the button visible, which PerformClick needs before it raises Click.
                form.Show();
                form.buttonInstall.PerformClick();
            }

            var workplace = EnvironmentWorker.ProgramFilesVelvoVoEsWorkplaceDirPath;
            Assert.Equal("exe", File.ReadAllText(Path.Combine(workplace, "ESWorkplace.exe")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(workplace, "sub", "b.txt")));
            Assert.Equal("1.0", RegistryWorker.SoftwareVersion);
            Guid guid;
            Assert.True(Guid.TryParse(RegistryWorker.InstallGuid, out guid));
            Assert.True(File.Exists(Sandbox.DesktopShortcut));
            // Only the workplace shortcut is left, which proves the continue-installation shortcut
            // was removed at the end.
            Assert.Equal(new[] { "УАРМ ОДПГ.url" }, Directory.GetFiles(Sandbox.StartupDir).Select(Path.GetFileName));
            // A fresh dialog reads the version that the install just stored in the registry.
            using (var form = new InstalledAlready()) { Assert.Contains("версии 1.0", form.labelInfo.Text); }
        }

        [Fact]
        public void Install_NoPackageInTemp_SaysNoneFoundAndCannotInstall()
        {
            Sandbox.Reset();
            using (var form = new InstallInitForm())
            {
                // No Show is needed here because the constructor alone decides the message and the
                // button state.
                Assert.StartsWith("Пакет установки УАРМ ОДПГ (Inst_<версия>.zip) не найден", form.labelInfo.Text);
                Assert.False(form.buttonInstall.Enabled);
            }
        }
    }

    public class UninstallTests
    {
        [Fact]
        public void Uninstall_Yes_RemovesFilesShortcutsAndRegistryKeys()
        {
            Sandbox.Reset();
            var workplace = EnvironmentWorker.ProgramFilesVelvoVoEsWorkplaceDirPath;
            Directory.CreateDirectory(Path.Combine(workplace, "sub"));
            File.WriteAllText(Path.Combine(workplace, "sub", "b.txt"), "b");
            ShortcutsHelper.CreateShortcuts();
            ShortcutsHelper.CreateAutorunShortcut();
            RegistryWorker.SoftwareVersion = "1.0";

            using (var form = new UninstallQuestionForm())
            {
                form.Show();
                form.buttonYes.PerformClick();
                Assert.Equal("УАРМ ОДПГ удалено.", form.labelInfo.Text);
            }

            // The whole program folder is deleted, so the sandboxed Program Files folder must end
            // up empty.
            Assert.Empty(Directory.GetFileSystemEntries(Environment.GetEnvironmentVariable("PROGRAMFILES")));
            Assert.False(File.Exists(Sandbox.DesktopShortcut));
            Assert.Empty(Directory.GetFiles(Sandbox.StartupDir));
            // The installation's registry key is expected to be gone entirely, not just emptied.
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\ZalreRix"));
        }
    }

    //vsftpd на 127.0.0.1, отдает Upd_2.0.zip
    public sealed class FtpServer : IDisposable
    {
        public readonly string Address;
        private readonly Process _vsftpd;

        public FtpServer()
        {
            var root = Path.Combine(Sandbox.Root, "ftp");
            Directory.CreateDirectory(root);
            Sandbox.MakeZip(Path.Combine(root, "Upd_2.0.zip"), "2.0", "ESWorkplace.exe", "new", "sub/c.txt", "c");

            // Binding port 0 makes the system pick a free port. The listener is stopped right away
            // so vsftpd can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // vsftpd needs this empty directory to exist before it starts.
            Directory.CreateDirectory("/var/run/vsftpd/empty");
            var config = Path.Combine(Sandbox.Root, "vsftpd.conf");
            // Anonymous login without a password, rooted at the ftp folder and bound to loopback.
            // background=NO keeps vsftpd as the started process, so Dispose can kill it.
            File.WriteAllText(config, string.Join("\n", "listen=YES", "listen_address=127.0.0.1", "listen_port=" + port,
                "anonymous_enable=YES", "anon_root=" + root, "no_anon_password=YES", "seccomp_sandbox=NO",
                "pasv_address=127.0.0.1", "background=NO", ""));
            _vsftpd = Process.Start("vsftpd", config);
            Address = "127.0.0.1:" + port;

            // Polls for up to 50 × 100 ms = 5 s until the port accepts connections. After that the
            // constructor returns anyway.
            for (var i = 0; i < 50; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            _vsftpd.Kill();
            _vsftpd.WaitForExit();
        }
    }

    /// <summary>
    /// IClassFixture starts one server for all tests in this class and disposes it after the last
    /// one.
    /// </summary>
    public class UpdateTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer _ftp;

        public UpdateTests(FtpServer ftp) { _ftp = ftp; }

        [Fact]
        public void Update_WaitsWhileWorkplaceRunsThenReplacesFiles()
        {
            Sandbox.Reset();
            var exePath = Path.Combine(EnvironmentWorker.ProgramFilesVelvoVoEsWorkplaceDirPath, "ESWorkplace.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(exePath));
            File.WriteAllText(exePath, "old");
            RegistryWorker.SoftwareVersion = "1.0";

            // A process named ESWorkplace makes the Load attempt stop at the running check.
            var workplace = Sandbox.StartWorkplace();
            using (var form = new ESWorkplaceWorkedForm("2.0", _ftp.Address))
            {
                try
                {
                    form.Show();
                    // Right after Show, the Load attempt must have changed neither the files nor
                    // the version.
                    Assert.Equal("old", File.ReadAllText(exePath));
                    Assert.Equal("1.0", RegistryWorker.SoftwareVersion);
                }
                finally
                {
                    // Killed in finally so the sleeper cannot outlive a failed assert. Waiting
                    // ensures the running check sees it gone.
                    workplace.Kill();
                    workplace.WaitForExit();
                }
                // The retry button is still enabled because the first attempt returned before
                // disabling it.
                form.buttonCheck.PerformClick();
            }

            Assert.Equal("new", File.ReadAllText(exePath));
            Assert.Equal("c", File.ReadAllText(Path.Combine(Path.GetDirectoryName(exePath), "sub", "c.txt")));
            Assert.Equal("2.0", RegistryWorker.SoftwareVersion);
        }

        [Fact]
        public void Update_VersionMissingOnServer_SaysDownloadFailed()
        {
            Sandbox.Reset();
            // The server holds no package for 9.9, so the Load attempt must end in the
            // download-failed message.
            using (var form = new ESWorkplaceWorkedForm("9.9", _ftp.Address))
            {
                form.Show();
                Assert.StartsWith("Не удалось загрузить обновление 9.9", form.labelInfo.Text);
            }
        }
    }
}
