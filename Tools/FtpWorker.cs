/*
 * Fetches an update archive named Upd_<version>.zip from an FTP server into TEMP, where
 * FileOperationHelper.Unpack looks for update packages. The constructor normalizes the server
 * address once, DownloadUpdate builds the file URL and retries, and DownloadFile runs a size query
 * followed by the download, turning any failure into false.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace Tools
{
    public class FtpWorker
    {
        private string _ftpServer;

        public FtpWorker(string ftpServer)
        {
            if (ftpServer[ftpServer.Length - 1] != '/') { ftpServer = ftpServer + "/"; }
            if (!ftpServer.StartsWith("ftp://", true, CultureInfo.InvariantCulture))
            { ftpServer = string.Format("ftp://{0}", ftpServer); }
            _ftpServer = ftpServer;
        }

        public bool DownloadUpdate(string version)
        {
            if (string.IsNullOrEmpty(_ftpServer)) { return false; }
            var fileName = string.Format("Upd_{0}.zip", version);
            var source = string.Format("{0}{1}", _ftpServer, fileName);
            var destination = Path.Combine(EnvironmentWorker.TempFolder, fileName);
            if (File.Exists(destination)) { File.Delete(destination); }
            var tryCount = 0;
            // Makes up to ten attempts, and tryCount counts failures: success on the third try
            // leaves 2 and returns true, while ten failures leave 10 and return false.
            while (tryCount < 10 && !DownloadFile(source, destination))
            { tryCount++; }
            if (tryCount == 10) { return false; }
            return true;
        }

        public static bool DownloadFile(string source, string destination)
        {
            try
            {
                // The size query throws for a missing file before any download starts; its result
                // is otherwise unused, and every exception becomes false.
                var sizeRequest = (FtpWebRequest)WebRequest.Create(source);
                sizeRequest.Method = WebRequestMethods.Ftp.GetFileSize;
                var sizeResponse = (FtpWebResponse)sizeRequest.GetResponse();
                sizeResponse.Close();
                
                var downloadRequest = (FtpWebRequest)WebRequest.Create(source);
                downloadRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                var response = (FtpWebResponse)downloadRequest.GetResponse();
                var responseStream = response.GetResponseStream();
                if (responseStream == null) { return false; }

                var buffer = new List<byte>();

                int value;
                // Bytes are buffered in memory and written only after the stream ends, so a broken
                // transfer leaves no file at destination.
                while (responseStream.CanRead && (value = responseStream.ReadByte()) != -1)
                {
                    buffer.Add((byte)value);
                }
                response.Close();


                if (File.Exists(destination)) { File.Delete(destination); }
                File.WriteAllBytes(destination, buffer.ToArray());
                return true;
            }
            catch (Exception) { return false; }
        }

        
    }
}
