/*
 * Unpacks an installation or update zip found in TEMP and copies its contents into the EsWorkplace
 * folder under the Program Files ZalreRix folder. Unpack must run first on the same instance,
 * because it records the temporary extraction folder that MoveUnpackedFilesToTargetFolder deletes
 * after copying. CheckFolder is the shared check-or-create step. RemoveOrMoveToTemp works on its
 * own: it clears a file out of the way and parks it in TEMP when the file cannot be deleted.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Tools
{
    public class FileOperationHelper
    {
        /// <summary>
        /// Set only by CheckOrCreateTargetFolder, after both target folders exist; read by the copy
        /// step.
        /// </summary>
        private string _targetDir;
        private readonly string _tempFolderPath;
        /// <summary>
        /// Recorded by Unpack and deleted by MoveUnpackedFilesToTargetFolder; it stays empty on an
        /// instance where Unpack was never called, which skips that cleanup.
        /// </summary>
        private string _tempUnpackFolder = string.Empty;
        private string _zipFilePath = string.Empty;


        public FileOperationHelper()
        { 
            _tempFolderPath = Environment.GetEnvironmentVariable("TEMP"); 
        }

        /// <summary>
        /// For versionView 13.76.175 and isInstallation false, it expects TEMP\Upd_13.76.175.zip,
        /// extracts it to TEMP\&lt;new guid&gt;, deletes the zip and returns the folder holding the
        /// files.
        /// </summary>
        public string Unpack(string versionView, bool isInstallation = true)
        {
            //собираем путь к файлу
            var filename = isInstallation ? string.Format("Inst_{0}.zip", versionView) : string.Format("Upd_{0}.zip", versionView);
            _zipFilePath = Path.Combine(_tempFolderPath, filename);

            if (!File.Exists(_zipFilePath)) { throw new FileNotFoundException("Не найден файл с пакетом установки/обновления. " + _zipFilePath); }
            
            //вычисляем пути распокованных файлов
            var unpacker = new FastZip();
            _tempUnpackFolder = CreateUnpackTempFolder();
            unpacker.ExtractZip(_zipFilePath, _tempUnpackFolder, null);

            // A failed zip deletion is ignored; the files are already extracted, so the install
            // continues with the archive left in TEMP.
            try { File.Delete(_zipFilePath); }
            catch (Exception) { }

            // The returned root is picked in this order: a subfolder named after the version, then
            // an ESWorkplace subfolder, else the extraction folder itself.
            var newFilesPath = Path.Combine(_tempUnpackFolder, versionView); //для новых версий Update. Получается Temp/Guid/13.76.175   
            if (Directory.Exists(newFilesPath)) { return newFilesPath; }
            var oldVersionFilesPath = Path.Combine(_tempUnpackFolder, "ESWorkplace"); //для старых версий 
            if (Directory.Exists(oldVersionFilesPath)) { return oldVersionFilesPath; }
            return _tempUnpackFolder;
        }

        private string CreateUnpackTempFolder()
        {
            //+возвращает путь к полученной временной папке
            //папку уникализируем Guid, в решультате получается Temp/Guid
            var dirGuid = Guid.NewGuid().ToString();
            var tempDir = Path.Combine(_tempFolderPath, dirGuid);
            //если папка уже есть, то удаляем ее
            if (Directory.Exists(tempDir)) { Directory.Delete(tempDir); }

            //создаем папку
            if (CheckFolder(tempDir, true)) { return tempDir; }
            // Reached when CheckFolder reports false, which includes a creation exception it
            // swallowed.
            throw new DirectoryNotFoundException("Не удалось создать временную папку для распаковки файлов " + tempDir);
        }

        /// <summary>
        /// Returns true if the folder exists or was just created; it returns false when creation is
        /// not requested or throws, so callers turn false into their own exception.
        /// </summary>
        private bool CheckFolder(string path, bool createIfNoExists = true)
        {
            //+метод проверяет наличие папки и создает ее, если требуется
            if (Directory.Exists(path)) { return true; }
            try
            {
                if (createIfNoExists) { Directory.CreateDirectory(path); return true; }
                return false;
            }
            catch (Exception) { return false; }
        }

        private void CheckOrCreateTargetFolder()
        {
            // Unlike EnvironmentWorker, ?? falls back only when ProgramFiles(x86) is unset, not
            // when it is empty.
            var programFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)") ?? Environment.GetEnvironmentVariable("ProgramFiles");
            var velvoVo = Path.Combine(programFilesX86, Constants.EsFolderName);
            var esWorkplace = Path.Combine(velvoVo, Constants.EsWorkplaceForlder);

            //проверяем/создаем папку "C:\Program Files (x86)\ExpertSolutions"
            if (!CheckFolder(velvoVo, true))
            { throw new DirectoryNotFoundException("Не удалось создать папку ZalreRix"); }

            //проверяем/создаем папку "C:\Program Files (x86)\ExpertSolutions\EsWorkplace"            
            if (!CheckFolder(esWorkplace, true))
            { throw new DirectoryNotFoundException("Не удалось создать папку EsWorkplace"); }

            _targetDir = esWorkplace;
        }

        public void MoveUnpackedFilesToTargetFolder(string unpackedFilesPath)
        {
            CheckOrCreateTargetFolder();
            CopyDirectory(unpackedFilesPath, _targetDir);

            // The extraction folder is removed recursively only after the copy has finished; if
            // copying throws, the folder stays in TEMP.
            if (!string.IsNullOrEmpty(_tempUnpackFolder) && Directory.Exists(_tempUnpackFolder))
            { Directory.Delete(_tempUnpackFolder, true); }
        }

        /// <summary>
        /// Copies files first, then recurses into each subfolder; existing target files are
        /// overwritten, and target files with no source counterpart are left in place.
        /// </summary>
        private void CopyDirectory(string source, string destination)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(destination))
            { throw new ArgumentException("Путь к папке не может быть пустым"); }

            if (!Directory.Exists(source)) { throw new DirectoryNotFoundException("Папка источника не существует"); }
            if (!CheckFolder(destination, true)) { throw new DirectoryNotFoundException("Не существует путь " + destination); }

            var folder = new DirectoryInfo(source);
            var files = folder.GetFiles();

            foreach (var file in files)
            {
                var destFile = Path.Combine(destination, file.Name);
                file.CopyTo(destFile, true);
            }

            var folders = folder.GetDirectories();
            foreach (var f in folders)
            {
                var sourceFolder = Path.Combine(source, f.Name);
                var destFolder = Path.Combine(destination, f.Name);
                CopyDirectory(sourceFolder, destFolder);
            }

        }

        /// <summary>
        /// Returns true for a missing file, a deleted one, or one moved to TEMP\&lt;guid&gt;.old;
        /// it returns false only when both the delete and the move fail.
        /// </summary>
        public bool RemoveOrMoveToTemp(string filePath)
        {
            //метод проверяет наличие файла и пробует его удалить; если не удается - перемещает его во временную папку
            if (!File.Exists(filePath)) { return true; }

            try
            {
                File.Delete(filePath);
                return true;
            }
            catch (Exception)
            {
                //не получилось удалить. Перемещаем во временную папку
                var tempFile = Path.Combine(_tempFolderPath, string.Format("{0}.old", Guid.NewGuid()));
                try
                {
                    if (File.Exists(tempFile))
                    { File.Delete(tempFile); }
                    File.Move(filePath, tempFile);
                    return true;
                }
                catch (Exception) { return false; }
            }

        }
    }
}
