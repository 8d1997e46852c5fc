/*
 * Reports whether any process named ESWorkplace, without its extension, is running.
 */
using System.Diagnostics;

namespace Installer.Classes.Local
{
    public static class WorkplaceProcessInfo
    {
        //запущено ли УАРМ ОДПГ (ESWorkplace.exe)
        public static bool ProcessIsRunned
        {
            get { return Process.GetProcessesByName("ESWorkplace").Length > 0; }
        }
    }
}
