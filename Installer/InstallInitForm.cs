/*
 * Offers to install the workplace from an Inst_<version>.zip package in the temp folder. The
 * constructor finds the package and either shows its version or disables the install button. A
 * click then unpacks and moves the files, fixes the install GUID and installs msxml6 and Hpshield.
 * It then creates the Desktop, Start Menu and Startup shortcuts, stores the version in the
 * registry and last removes the continue-installation shortcut. _version is fixed in the
 * constructor and reused by every click.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Installer.Classes.Local;
using Tools;

namespace Installer
{
    public class InstallInitForm : Form
    {
        internal readonly Label labelInfo;
        internal readonly Button buttonInstall;
        private readonly string _version;

        public InstallInitForm()
        {
            Text = "Установка УАРМ ОДПГ";
            ClientSize = new Size(460, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            labelInfo = new Label { Location = new Point(12, 12), Size = new Size(436, 80) };
            buttonInstall = new Button { Text = "Установить", Location = new Point(252, 110), Size = new Size(96, 28) };
            var buttonClose = new Button { Text = "Закрыть", Location = new Point(352, 110), Size = new Size(96, 28) };
            buttonInstall.Click += ButtonInstallClick;
            buttonClose.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { labelInfo, buttonInstall, buttonClose });

            //пакет установки Inst_<версия>.zip лежит во временной папке
            _version = FindPackageVersion();
            if (_version == null)
            {
                labelInfo.Text = "Пакет установки УАРМ ОДПГ (Inst_<версия>.zip) не найден в папке " + EnvironmentWorker.TempFolder;
                buttonInstall.Enabled = false;
                return;
            }
            labelInfo.Text = string.Format("Будет установлено УАРМ ОДПГ версии {0}.", _version);
        }

        private static string FindPackageVersion()
        {
            var tempFolder = EnvironmentWorker.TempFolder;
            if (!Directory.Exists(tempFolder)) { return null; }
            var packages = Directory.GetFiles(tempFolder, "Inst_*.zip");
            if (packages.Length == 0) { return null; }
            // Takes the first match returned by GetFiles and strips the prefix and extension, for
            // example Inst_1.0.zip gives 1.0. If several packages exist, which one wins is not
            // defined here.
            return Path.GetFileNameWithoutExtension(packages[0]).Substring("Inst_".Length);
        }

        private void ButtonInstallClick(object sender, EventArgs e)
        {
            // Disabled for the run so a second click cannot start a parallel install. It is
            // re-enabled only on failure, so the user can retry.
            buttonInstall.Enabled = false;
            try
            {
                var fileHelper = new FileOperationHelper();
                fileHelper.MoveUnpackedFilesToTargetFolder(fileHelper.Unpack(_version));
                GuidFixHelper.Fix();
                HpshieldInstaller.InstallMsxml();
                HpshieldInstaller.InstallHpshieldOrRun();
                // Shortcut failures are turned into an exception so they reach the same error path
                // as the other steps.
                if (!ShortcutsHelper.CreateShortcuts() || !ShortcutsHelper.CreateAutorunShortcut())
                { throw new IOException("Не удалось создать ярлыки УАРМ ОДПГ"); }
                // The version is written only after every earlier step succeeded, so a failed
                // install leaves no version for the installed-already dialog to show.
                RegistryWorker.SoftwareVersion = _version;
                // Removed last, so any failure above keeps the installer in Startup to continue at
                // the next logon.
                ShortcutsHelper.RemoveContinueInstallationShortcut();
                labelInfo.Text = string.Format("УАРМ ОДПГ версии {0} установлено в папку {1}.", _version, EnvironmentWorker.ProgramFilesVelvoVoEsWorkplaceDirPath);
            }
            catch (Exception ex)
            {
                labelInfo.Text = "Установка не завершена: " + ex.Message;
                buttonInstall.Enabled = true;
            }
        }
    }
}
