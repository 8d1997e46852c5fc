/*
 * Dialog that tells the user the workplace is already installed. It shows the version read from
 * the registry and the workplace folder, and has only a close button. The text is built once in
 * the constructor, so a registry change while the form is open is not reflected.
 */
using System.Drawing;
using System.Windows.Forms;
using Tools;

namespace Installer
{
    public class InstalledAlready : Form
    {
        internal readonly Label labelInfo;

        public InstalledAlready()
        {
            Text = "Установка УАРМ ОДПГ";
            ClientSize = new Size(460, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            labelInfo = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(436, 70),
                Text = string.Format("УАРМ ОДПГ версии {0} уже установлено в папку {1}.",
                    RegistryWorker.SoftwareVersion, EnvironmentWorker.ProgramFilesVelvoVoEsWorkplaceDirPath)
            };
            var buttonClose = new Button { Text = "Закрыть", Location = new Point(352, 90), Size = new Size(96, 28) };
            buttonClose.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { labelInfo, buttonClose });
        }
    }
}
