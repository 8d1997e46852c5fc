/*
 * Names of the folders that the path helpers combine under the Program Files directory.
 */
namespace Tools
{
    public static class Constants
    {
        public const string EsFolderName = "ZalreRix";
        public const string EsUpdateForlder = "Update";
        public const string EsWorkplaceForlder = "EsWorkplace";
    }
}
