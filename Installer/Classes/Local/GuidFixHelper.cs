using System;
using Tools;

namespace Installer.Classes.Local
{
    public static class GuidFixHelper
    {
        public static void Fix()
        {
            //если GUID установки отсутствует или испорчен - записываем новый
            Guid guid;
            if (!Guid.TryParse(RegistryWorker.InstallGuid, out guid)) { RegistryWorker.InstallGuid = Guid.NewGuid().ToString(); }
        }
    }
}
