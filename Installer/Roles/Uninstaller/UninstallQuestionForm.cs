/*
 * Asks whether to remove the workplace. On Yes it deletes the shortcuts, the program folder and
 * the registry installation data, then reports full or partial success. Each step adds its result
 * into one removed flag, and the flag chooses between the success message and a request to delete
 * leftovers by hand.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Installer.Classes.Local;
using Tools;

namespace Installer.Roles.Uninstaller
{
    public class UninstallQuestionForm : Form
    {
        internal readonly Label labelInfo;
        internal readonly Button buttonYes;
        internal readonly Button buttonNo;

        public UninstallQuestionForm()
        {
            Text = "Удаление УАРМ ОДПГ";
            ClientSize = new Size(400, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            labelInfo = new Label { Location = new Point(12, 12), Size = new Size(376, 60), Text = "Удалить УАРМ ОДПГ с этого компьютера?" };
            buttonYes = new Button { Text = "Да", Location = new Point(192, 80), Size = new Size(96, 28) };
            buttonNo = new Button { Text = "Нет", Location = new Point(292, 80), Size = new Size(96, 28) };
            buttonYes.Click += ButtonYesClick;
            buttonNo.Click += (sender, e) => Close();
            Controls.AddRange(new Control[] { labelInfo, buttonYes, buttonNo });
        }

        private void ButtonYesClick(object sender, EventArgs e)
        {
            // Yes works only once. No becomes a plain close button after uninstalling.
            buttonYes.Enabled = false;
            buttonNo.Text = "Закрыть";

            // Single & rather than && so the autorun shortcut is removed even when removing the
            // other shortcuts failed.
            var removed = ShortcutsHelper.RemoveShortcuts() & ShortcutsHelper.RemoveAutorunShortcut();
            try
            {
                //файл, который не удается удалить, перемещается во временную папку
                var dirPath = EnvironmentWorker.ProgramFilesVelvoVoDirPath;
                if (Directory.Exists(dirPath))
                {
                    var fileHelper = new FileOperationHelper();
                    // Every file in the tree goes through RemoveOrMoveToTemp first. The recursive
                    // delete afterwards then removes the now empty folders, and any exception
                    // there only clears the flag.
                    foreach (var file in Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories))
                    { removed &= fileHelper.RemoveOrMoveToTemp(file); }
                    Directory.Delete(dirPath, true);
                }
            }
            catch (Exception) { removed = false; }
            // Registry cleanup runs even after a file failure, so as much as possible is removed.
            removed &= RegistryWorker.RemoveInstallation();

            labelInfo.Text = removed
                ? "УАРМ ОДПГ удалено."
                : "УАРМ ОДПГ удалено не полностью. Удалите оставшиеся файлы из папки " + EnvironmentWorker.ProgramFilesVelvoVoDirPath + " вручную.";
        }
    }
}
