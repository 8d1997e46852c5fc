/*
 * Decides which installer role to run, from the command line and from what the registry already
 * holds. A named mutex allows one installer at a time; a second process may only apply the
 * "updateurl" command and then ends. The first process picks one of several paths. An argument can
 * choose the uninstaller, the updater or the URL update. With no argument, an installed version
 * opens the already-installed form, and otherwise a fresh installation starts. The uninstaller and
 * the updater first check that Program Files can be written.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Installer.Classes.Local;
using Installer.Roles.Updater;
using Tools;

namespace Installer
{
    internal static class Program
    {
        private static Mutex _mutex;

        [STAThread]
        private static void Main(string[] args)
        {
            // A name with no "Global\" prefix lives in the session namespace, so the
            // single-instance check covers only the current user session.
            string mutexName = "ESInstaller";

            // Both calls must come before any window is created, since
            // SetCompatibleTextRenderingDefault throws once a window exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            //Проверка - запущен ли установщик
            bool createdNew;

            // The mutex is created and taken at the probe itself, and kept in a static field so it
            // lives, and stays held, for the whole run of Main and marks this process as the running installer.
            _mutex = new Mutex(true, mutexName, out createdNew);

            // Another process already holds the mutex, so this one never becomes the running
            // installer.
            if (createdNew == false)
            {
                // Если программа установки УАРМ ОДПГ уже запущена - будет принят только аргумент обновления URL - т.к. он отработан так, чтобы работать без отдельного процесса установщика
                if (args.Length > 0 &&
                    "updateurl".Equals(args[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    // This mode only writes a registry value and may show message boxes, so it can
                    // run beside an installer that is already open.
                    RunUpdateUrlMode(args);

                    Application.Exit();
                    return;
                }
                
                MessageBox.Show("Программа установки уже запущена. Невозможно запустить две копии программы.",
                    "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Stop);

                Application.Exit();
                return;
            }

            // Only the first argument picks a mode; an unrecognised one falls through to the
            // normal install or installed-already path.
            if (args.Length > 0)
            {
                if ("uninstall".Equals(args[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    RunUninstallerMode();
                    return;
                }
                if ("updater".Equals(args[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    RunUpdaterMode(args);
                    return;
                }
                if ("updateurl".Equals(args[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    RunUpdateUrlMode(args);
                    return;
                }
            }

            // A non-empty stored version is taken to mean the software is installed.
            if (!string.IsNullOrEmpty(RegistryWorker.SoftwareVersion))
            {
                Application.Run(new InstalledAlready());
            }
            else
            {
                // The shortcut is created before the install form opens, so it exists even if the
                // wizard is closed part-way.
                ShortcutsHelper.CreateContinueInstallationShortcut();

                Application.Run(new InstallInitForm());
            }
        }

        private static void RunUpdateUrlMode(string[] args)
        {
            // args[0] is read before the length test, so callers must pass at least one argument,
            // as Main does; "updateurl" with no URL returns without any message.
            if (!"updateurl".Equals(args[0], StringComparison.InvariantCultureIgnoreCase) ||
                args.Length < 2)
            {
                return;
            }

            string newUrl = args[1];

            try
            {
                RegistryWorker.ServiceUrl = newUrl;

                // Reading the value back confirms that the write took effect before the user is
                // told anything.
                bool completed = RegistryWorker.ServiceUrl == newUrl;

                // The restart notice appears only when the write is confirmed and the workplace
                // process is running; otherwise the update is silent.
                if (completed && WorkplaceProcessInfo.ProcessIsRunned)
                {
                    MessageBox.Show(
                        "Внимание, были автоматически изменены настройки СПО \"Универсальное АРМ ОДПГ\". " +
                        "\r\nДля корректной работы необходим перезапуск программы.", "Обновление настроек УАРМ ОДПГ",
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(
                    "Внимание! Не удалось обновить настройки CПО \"Универсальное АРМ ОДПГ\". Возможна некорректная работа программы. " +
                    "Обратитесь в службу технической поддержки", "Предупреждение", MessageBoxButtons.OK,
                    MessageBoxIcon.Stop);
            }
        }

        private static void RunUpdaterMode(string[] args)
        {
            // Rights are checked before the arguments, so a user without write access gets the
            // warning whatever the arguments are.
            if (!FileSystemWorker.CanWriteToProgramFiles())
            {
                MessageBox.Show("Запустите средство проверки обновлений УАРМ ОДПГ с правами Администратора.",
                    "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Application.Exit();
                return;
            }

            if (!"updater".Equals(args[0], StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // The repair path needs exactly two arguments, for example "updater FixGuid"; a third
            // argument sends it to the version check instead.
            if (args.Length == 2 && "FixGuid".Equals(args[1], StringComparison.InvariantCultureIgnoreCase))
            {
                GuidFixHelper.Fix();

                // The && chain stops at the first step that fails, so if RemoveAutorunShortcut
                // fails, no shortcuts are created again.
                bool shortcutsIsFixed = ShortcutsHelper.RemoveShortcuts()
                                        && ShortcutsHelper.RemoveAutorunShortcut()
                                        && ShortcutsHelper.CreateAutorunShortcut()
                                        && ShortcutsHelper.CreateShortcuts();

                if (shortcutsIsFixed == false)
                {
                    MessageBox.Show("Не удалось изменить ярлыки. Возможна некорректная работа обновлений УАРМ ОДПГ. " +
                        "Требуется переустановка ПО УАРМ ОДПГ!", "Предупреждение!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

                // A failure in the component installs is reported, as a failure with the shortcuts is.
                try
                {
                    HpshieldInstaller.InstallMsxml();
                    HpshieldInstaller.InstallHpshieldOrRun();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Не удалось установить компоненты УАРМ ОДПГ: " + ex.Message + ". " +
                        "Требуется переустановка ПО УАРМ ОДПГ!", "Предупреждение!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

                return;
            }

            // For example, "updater 2.1 srv01" gives version "2.1" and server "srv01"; any other
            // count returns with no window and no message.
            if (args.Length != 3)
            {
                return;
            }

            string version = args[1];
            string server = args[2];
            Application.Run(new ESWorkplaceWorkedForm(version, server));
        }

        private static void RunUninstallerMode()
        {
            if (!FileSystemWorker.CanWriteToProgramFiles())
            {
                MessageBox.Show("Запустите средство удаления УАРМ ОДПГ с правами Администратора.", "Предупреждение",
                     MessageBoxButtons.OK, MessageBoxIcon.Warning);

                Application.Exit();
                return;
            }

            Application.Run(new Roles.Uninstaller.UninstallQuestionForm());
        }
    }
}
