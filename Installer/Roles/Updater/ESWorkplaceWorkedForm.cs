/*
 * Updates the installed workplace to a given version from an FTP server, but only while no
 * ESWorkplace process is running. The form tries once when it loads. While the program is running,
 * it asks the user to close it and keeps the retry button enabled. Otherwise it downloads the
 * update, unpacks and moves the files, and then stores the new version in the registry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Installer.Classes.Local;
using Tools;

namespace Installer.Roles.Updater
{
    public class ESWorkplaceWorkedForm : Form
    {
        internal readonly Label labelInfo;
        internal readonly Button buttonCheck;
        private readonly string _version;
        private readonly string _server;

        /// <param name="version">версия, до которой обновляется УАРМ ОДПГ</param>
        /// <param name="server">адрес FTP-репозитория обновлений</param>
        public ESWorkplaceWorkedForm(string version, string server)
        {
            _version = version;
            _server = server;

            Text = "Обновление УАРМ ОДПГ";
            ClientSize = new Size(460, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            labelInfo = new Label { Location = new Point(12, 12), Size = new Size(436, 80) };
            buttonCheck = new Button { Text = "Проверить снова", Location = new Point(212, 110), Size = new Size(136, 28) };
            var buttonClose = new Button { Text = "Закрыть", Location = new Point(352, 110), Size = new Size(96, 28) };
            buttonCheck.Click += (sender, e) => TryUpdate();
            buttonClose.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { labelInfo, buttonCheck, buttonClose });

            // Attempting the update on Load rather than in the constructor means the check runs
            // only once the form is shown.
            Load += (sender, e) => TryUpdate();
        }

        private void TryUpdate()
        {
            //обновлять можно только закрытое УАРМ ОДПГ
            if (WorkplaceProcessInfo.ProcessIsRunned)
            {
                // Returning before the button is disabled leaves "check again" usable for the next
                // attempt.
                labelInfo.Text = string.Format("Для обновления УАРМ ОДПГ до версии {0} закройте программу и нажмите \"Проверить снова\".", _version);
                return;
            }

            // From here on the button stays disabled, whether the update succeeds or fails.
            buttonCheck.Enabled = false;
            try
            {
                if (!new FtpWorker(_server).DownloadUpdate(_version))
                {
                    labelInfo.Text = string.Format("Не удалось загрузить обновление {0} с сервера {1}.", _version, _server);
                    return;
                }

                var fileHelper = new FileOperationHelper();
                // Unpacking and moving happen only after a successful download, so a failed
                // download leaves the installed files untouched.
                fileHelper.MoveUnpackedFilesToTargetFolder(fileHelper.Unpack(_version, false));
                // The version is recorded only after the files were moved, so an exception while
                // moving keeps the old version.
                RegistryWorker.SoftwareVersion = _version;
                labelInfo.Text = string.Format("УАРМ ОДПГ обновлено до версии {0}.", _version);
            }
            catch (Exception ex)
            {
                labelInfo.Text = "Не удалось установить обновление: " + ex.Message;
            }
        }
    }
}
