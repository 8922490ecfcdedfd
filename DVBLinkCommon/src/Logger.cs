/*
 * Appends timestamped lines to a log file in the data directory through one shared instance. Init
 * or Reset must set the file name first. Each Write then opens the existing file, seeks to its end
 * and writes one UTF-8 line, all under a lock on the instance so concurrent writes don't
 * interleave.
 */
using System;
using System.Text;
using System.IO;
using DVBLink.Common;

namespace DVBLink.Logging
{
    public sealed class Logger
    {
        private static readonly string ERROR_FILE_NAME_MSG = "Invalid file name";

        public void Init(string log_file_name)
        {
            Reset(log_file_name);
        }

        public void Reset(string log_file_name)
        {
            lock (this)
            {
                log_file_name_ = log_file_name;
            }
        }

        public bool Write(string message)
        {
            bool success = true;

            lock (this)
            {
                // This check sits outside the try, so a missing file name throws instead of
                // returning false.
                if (string.IsNullOrEmpty(log_file_name_))
                {
                    throw (new Exception(ERROR_FILE_NAME_MSG));
                }
                try
                {
                    string full_path = DVBLinkSettings.DVBLinkDirectory + Path.DirectorySeparatorChar + log_file_name_;

                    // FileMode.Open requires the file to exist already. A missing file, or one
                    // another handle holds open (FileShare.None), makes the open throw, and Write
                    // returns false.
                    FileStream fs = File.Open(full_path, FileMode.Open, FileAccess.Write, FileShare.None);

                    try
                    {
                        fs.Seek(0, SeekOrigin.End);
                        // The timestamp uses local time in the current culture's default format,
                        // and each line ends with "\n".
                        byte[] buf = System.Text.Encoding.UTF8.GetBytes(DateTime.Now.ToString() + ": " + message + "\n");
                        fs.Write(buf, 0, buf.Length);
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Dispose();
                        }
                    }
                }
                catch (Exception)
                {
                    success = false;
                }
            }

            return success;
        }

        private Logger()
        {
        }

        public static Logger Instance
        {
            get
            {
                return instance_;
            }
        }

        private string log_file_name_;
        /// <summary>
        /// Created once when the type initialises. The private constructor stops other code from
        /// making more instances.
        /// </summary>
        private static readonly Logger instance_ = new Logger();
    }
}
