using System;
using System.IO;
using System.Web.Hosting;

namespace Project.Models.Functions
{
    public class MessageWriteToFile
    {
        private readonly string message;
        // requests that log at the same time append to the same daily file one after another
        private static readonly object fileLock = new object();

        public MessageWriteToFile(Exception ex)
        {
            message = ex.ToString();
        }

        public MessageWriteToFile(string text)
        {
            message = text;
        }

        /// <summary>
        /// Appends the message to the file; an empty path writes the application's log file
        /// </summary>
        public void WriteToFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                // MapPath gives null outside a hosted web application, so the base directory is
                // used instead.
                string root = HostingEnvironment.MapPath("~") ?? AppDomain.CurrentDomain.BaseDirectory;
                // The local date is in the name, so each day starts a new file.
                path = Path.Combine(root, "Logs", "Log_" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The lock only orders writers inside this process.
            lock (fileLock)
                File.AppendAllText(path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
