/*
 * Stores the application's settings in the Windows registry through a static table that maps each
 * setting name to a LocalMachine subkey, a default value and a value kind. SetValue and GetValue
 * share that table and use the setting name as the registry value name. GetValue calls SetValue to
 * write the default when a setting is absent. Typed properties wrap a few settings, and
 * RemoveInstallation deletes the ZalreRix subtree from both the machine and current-user hives.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;

namespace Tools
{
    /// <summary>
    /// One table entry: the LocalMachine subkey, the value written when the setting is absent, and
    /// the kind used on every write; the kind defaults to String.
    /// </summary>
    public class RegParam
    {
        public string Path;
        public object DefaultVal;
        public RegistryValueKind RegValKind = RegistryValueKind.String;
    }

    public static class RegistryWorker
    {
        /// <summary>
        /// Keyed by setting name, which is also the registry value name; filled once by the static
        /// constructor.
        /// </summary>
        private static Dictionary<string, RegParam> _allParams;

        static RegistryWorker()
        {
            // Several settings share a subkey and differ only by value name, such as install-guid
            // and software-version under Software\ZalreRix\Install.
            var allParams = new Dictionary<string, RegParam>();

            /*регистрационный GUID конкретного экземпляра установки; 
              с этим GUID регистрируется лицензия и ожидается обратная регистрация*/
            allParams.Add("install-guid", new RegParam
            {
                Path = @"Software\ZalreRix\Install",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*текущая версия ПО*/
            allParams.Add("software-version", new RegParam
            {
                Path = @"Software\ZalreRix\Install",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*адрес репозитория обновления*/
            allParams.Add("service_url", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\common",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*целевой сервер TAPI*/
            allParams.Add("fsdep", new RegParam
            {
                Path = @"Software\ZalreRix\WPtapiFS",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*целевой порт TAPI*/
            allParams.Add("fsdep-port", new RegParam
            {
                Path = @"Software\ZalreRix\WPtapiFS",
                DefaultVal = "",
                RegValKind = RegistryValueKind.DWord
            });

            /*запасной сервер TAPI*/
            allParams.Add("backup-fsdep", new RegParam
            {
                Path = @"Software\ZalreRix\WPtapiFS",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*запасной порт TAPI*/
            allParams.Add("backup-fsdep-port", new RegParam
            {
                Path = @"Software\ZalreRix\WPtapiFS",
                DefaultVal = "",
                RegValKind = RegistryValueKind.DWord
            });

            /*применять контекст вызова*/
            allParams.Add("make-call-context", new RegParam
            {
                Path = @"Software\ZalreRix\WPtapiFS",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*контекст с переменными для вызова*/
            allParams.Add("contact-template", new RegParam
            {
                Path = @"Software\ZalreRix\WPtapiFS",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*файл лога*/
            allParams.Add("log-file", new RegParam
            {
                Path = @"Software\ZalreRix\WPtapiFS",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*уровень логирования*/
            allParams.Add("log-level", new RegParam
            {
                Path = @"Software\ZalreRix\WPtapiFS",
                DefaultVal = "",
                RegValKind = RegistryValueKind.DWord
            });

            /*использовать ли VR*/
            allParams.Add("vr_enabled", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\SIP",
                DefaultVal = "true",
                RegValKind = RegistryValueKind.String
            });

            /*VR user id*/
            allParams.Add("vr_username", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\SIP",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*VR domain*/
            allParams.Add("vr_domain", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\SIP",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*VR пароль*/
            allParams.Add("vr_password", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\SIP",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*использовать телефонию или нет*/
            allParams.Add("ar_enabled", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\SIP",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*AR user id*/
            allParams.Add("ar_username", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\SIP",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*AR domain*/
            allParams.Add("ar_domain", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\SIP",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*AR пароль*/
            allParams.Add("ar_password", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\SIP",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*приоритет кодеков*/
            allParams.Add("codec_priority", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\codecs",
                DefaultVal = "",
                RegValKind = RegistryValueKind.MultiString
            });

            /*последний гуид СЗИ(СПДС) подключения*/
            allParams.Add("sstuguid", new RegParam
            {
                Path = @"Software\ZalreRix\ESWorkplace\common",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            /*ЕСВР клиента (его последний гуид)*/
            allParams.Add("es-workplace-guid", new RegParam
            {
                Path = @"Software\ZalreRix\",
                DefaultVal = "",
                RegValKind = RegistryValueKind.String
            });

            // Add throws on a duplicate name, which would fail type initialization and make every
            // later member access throw TypeInitializationException.
            _allParams = allParams;
        }

        /// <summary>
        /// Writes under LocalMachine, creating the subkey when it cannot be opened for writing, and
        /// always uses the kind from the table rather than the runtime type of value.
        /// </summary>
        private static void SetValue(string paramName, object value)
        { 
            // The dictionary indexer throws KeyNotFoundException for a name not in the table.
            var param = _allParams[paramName];
            if (param == null) { throw new KeyNotFoundException("Нет данных для параметра с таким именем"); }
            if (paramName.Equals("LMPackageLevel")) { paramName = "PackageLevel"; }
            var key = Registry.LocalMachine.OpenSubKey(param.Path, true);
            if (key == null) { key = Registry.LocalMachine.CreateSubKey(param.Path); }
            // For example, setting sstuguid to abc writes a String value named sstuguid under
            // Software\ZalreRix\ESWorkplace\common.
            key.SetValue(paramName, value, param.RegValKind);
            key.Close();
        }

        /// <summary>
        /// Returns the stored object as the registry gives it, for example an int for a DWord. With
        /// createIfNotExists true, a missing subkey or missing value is written with the default
        /// and that default is returned. With false, either case yields null and nothing is
        /// written.
        /// </summary>
        private static object GetValue(string paramName, bool createIfNotExists = true)
        {
            var param = _allParams[paramName];
            if (param == null) { throw new KeyNotFoundException("Нет данных для параметра с таким именем"); }
            var key = Registry.LocalMachine.OpenSubKey(param.Path);
            if (key == null)
            {
                if (createIfNotExists)
                {
                    SetValue(paramName, param.DefaultVal);
                    return param.DefaultVal;
                }
                return null;
            }

            var names = key.GetValueNames();
            var isExists = false;
            // Scans every value name with an ordinal, case-sensitive comparison to learn whether
            // the value exists.
            foreach (var name in names)
            { isExists = isExists || name == paramName; }

            if (!isExists && !createIfNotExists) { key.Close(); return null; }

            // A null here means the value is absent and createIfNotExists is true, since the other
            // absent case has already returned.
            var currentVal = key.GetValue(paramName);
            key.Close();
            // The key is closed first because SetValue reopens it for writing.
            if (currentVal == null)
            {
                SetValue(paramName, param.DefaultVal);
                return param.DefaultVal;
            }

            return currentVal;
        }


        /// <summary>
        /// Reads with createIfNotExists false, so an install with no guid yet yields null instead
        /// of gaining an empty value.
        /// </summary>
        public static string InstallGuid
        {
            get { var regGuid = GetValue("install-guid", false); if (regGuid == null) { return null; } return regGuid.ToString(); }
            set { SetValue("install-guid", value); }
        }

        /// <summary>
        /// Reading creates the value with its empty default when absent, so even a read can write
        /// to LocalMachine.
        /// </summary>
        public static string SoftwareVersion
        {
            get { return GetValue("software-version", true).ToString(); }
            set { SetValue("software-version", value); }
        }

        public static string ServiceUrl
        {
            get { return GetValue("service_url", true).ToString(); }
            set { SetValue("service_url", value); }
        }

        public static string SstuGuid
        {
            get { return GetValue("sstuguid", true).ToString(); }
            set { SetValue("sstuguid", value); }
        }

        public static string WorkplaceGuid
        {
            get { return GetValue("es-workplace-guid", true).ToString(); }
            set { SetValue("es-workplace-guid", value); }
        }

        public static bool HardwarePhone
        {
            // The value is stored inverted: ar_enabled false means HardwarePhone is true, and
            // setting true writes false.
            get { return !bool.Parse(GetValue("ar_enabled", true).ToString()); }
            set { SetValue("ar_enabled", value ? "false" : "true"); }
        }

        /// <summary>
        /// Clears LocalMachine first, and &amp;&amp; skips CurrentUser when that fails, so true
        /// means neither hive still holds a ZalreRix subkey.
        /// </summary>
        public static bool RemoveInstallation()
        {
            return RemoveZalreRixSubkey(Registry.LocalMachine.OpenSubKey("Software", true)) &&
                   RemoveZalreRixSubkey(Registry.CurrentUser.OpenSubKey("Software", true));
        }

        /// <summary>
        /// Owns the passed key and closes it in finally. A null key means failure, an absent
        /// ZalreRix subkey counts as success, and any exception gives false.
        /// </summary>
        private static bool RemoveZalreRixSubkey(RegistryKey key)
        {
            if (key == null) { return false; }
            try
            {
                var esKey = key.OpenSubKey("ZalreRix");

                if (esKey == null) { return true; }

                // The subkey was opened only to test its presence, and it is closed before
                // DeleteSubKeyTree removes it with all its descendants.
                esKey.Close();
                key.DeleteSubKeyTree("ZalreRix");
                return true;
            }
            catch (Exception) { return false; }
            finally { key.Close(); }
        }
    }
}
