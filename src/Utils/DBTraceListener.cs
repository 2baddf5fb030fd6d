/*
 * Trace listener that collects messages in memory and appends them in batches to log files named
 * application-ticks-machine.log. Every write goes through WriteToFile under a lock. The first
 * write picks the file name and prunes old logs, and a file over the size limit is replaced by a
 * freshly named one. The buffer is written out once it passes the limit or a caller asks to flush.
 * A failure during setup disables logging, and failures during a write are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace DorreZo.Utils
{
    public class DBTraceListener : TraceListener
    {
        #region private Member variables
        private bool _logDisabled;
        private string _fileName;
        private readonly string _savePath;
        private readonly string _applicationName;
        /// <summary>
        /// One value used two ways: files roll over past 512 * 1000 = 512,000 bytes, and the buffer
        /// is written once it exceeds 512 characters.
        /// </summary>
        private readonly int _maxSize = 512;// We will keep files of 512 KB
        /// <summary>
        /// Number of matching log files left after pruning; the oldest beyond this count are
        /// deleted.
        /// </summary>
        private readonly int _numberOfLogfilesToKeep = 20;	// Files to hold the logs on system
        /// <summary>
        /// Fields are application name, ticks and machine name; the tick part keeps names distinct,
        /// and the pruning filter puts * in its place.
        /// </summary>
        private readonly string _fileNameMask = "{0}-{1}-{2}.log";
        private string _messageBuffer = string.Empty;

        #endregion

        #region Constructors
        public DBTraceListener() : this(null)
        { }

        /// <summary>
        /// Any exception while resolving the entry assembly name or creating the folder leaves
        /// logging disabled for the listener's lifetime; with no folder given the default is a
        /// dbtrace folder in the temp path.
        /// </summary>
        public DBTraceListener(string folderName)
        {
            try
            {
                // get the program name
                _applicationName = Assembly.GetEntryAssembly().ManifestModule.Name.Replace(".exe", "");

                // use the folder name passed in or the dbtrace folder in the temp path
                if (string.IsNullOrEmpty(folderName))
                    _savePath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dbtrace"))
                                        .FullName;
                else
                    _savePath = folderName;

                // Create the directory if it doesn't exist
                Directory.CreateDirectory(_savePath);
            }
            catch
            {
                _logDisabled = true;
            }
        }
        #endregion

        #region Write to the file
        public override void Write(string message)
        {
            WriteToFile(message);
        }

        public override void WriteLine(string message)
        {
            WriteToFile(message);
        }

        public override void WriteLine(object o)
        {
            // A null object is logged as a fixed marker instead of failing on ToString.
            WriteToFile(o == null ? "Tracing null!!" : o.ToString());
        }

        private void WriteToFile(string message)
        {
            WriteToFile(message, false);
        }

        /// <summary>
        /// With flush true the buffer plus this message is written at once; with false the message
        /// is only buffered unless the buffer is already over the limit.
        /// </summary>
        public void WriteToFile(string message, bool flush)
        {
            // make sure that the thread is thread safe
            lock (this)
            {
                if (!_logDisabled)
                {
                    // Create a filename and delete old logs
                    try
                    {
                        // Runs only on the first write, since the name is never cleared; rollovers
                        // below choose a new name without pruning.
                        if (string.IsNullOrEmpty(_fileName))
                        {
                            DeleteOlderLogs();
                            _fileName = Path.Combine(_savePath, string.Format(_fileNameMask,
                                                                _applicationName,
                                                                DateTime.Now.Ticks,
                                                                Environment.MachineName));
                        }

                        if (File.Exists(_fileName))
                        {
                            var logInfo = new FileInfo(_fileName);
                            // Example: a 600,000-byte file exceeds 512,000, so the next batch goes
                            // to a new file whose name carries the current ticks.
                            if (logInfo.Length > (_maxSize * 1000))
                                _fileName = Path.Combine(_savePath, string.Format(_fileNameMask,
                                                                    _applicationName,
                                                                    DateTime.Now.Ticks,
                                                                    Environment.MachineName));
                        }

                        // Example: with 600 characters buffered, the next message is timestamped
                        // and appended, the whole buffer is written in one call, and the buffer is
                        // cleared.
                        if (_messageBuffer.Length > _maxSize | flush)
                        {
                            // This message gets no trailing newline because WriteLine below adds
                            // one.
                            _messageBuffer = _messageBuffer +
                                            string.Format("[{0}] >> {1}"
                                            , DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"), message);
                            using (StreamWriter logFile = new StreamWriter(_fileName, true))
                            {
                                logFile.WriteLine(_messageBuffer);
                                logFile.Close();
                                _messageBuffer = string.Empty;
                            }
                        }
                        else
                        {
                            // Lines containing ----- are stored without a timestamp, so separator
                            // lines stay unprefixed.
                            if (message.Contains("-----"))
                                _messageBuffer = _messageBuffer + $"{message}{Environment.NewLine}";
                            else
                                _messageBuffer = _messageBuffer +
                                string.Format("[{0}] >> {1}{2}", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"), message,
                                              Environment.NewLine);
                        }
                    }
                    catch
                    { }
                }
            }

        }

        public override void Flush()
        {
            base.Flush();
        }

        #endregion

        #region Delete old logs
        /// <summary>
        /// Lists the files matching application-*-machine.log in the save folder. With 23 files and
        /// a limit of 20, the sort puts the oldest first and indexes 0 to 2 are deleted. A file
        /// that cannot be deleted is skipped.
        /// </summary>
        private void DeleteOlderLogs()
        {
            var dir_info = new DirectoryInfo(_savePath);
            var fileFilter = string.Format(_fileNameMask, _applicationName, "*", Environment.MachineName);
            var file_list = dir_info.GetFiles(fileFilter);
            if (file_list.Length > _numberOfLogfilesToKeep)
            {
                Array.Sort(file_list, new CompareFileInfo());
                for (int i = 0; i < (file_list.Length - _numberOfLogfilesToKeep); i++)
                {
                    try
                    {
                        file_list[i].Delete();
                    }
                    catch
                    { }
                }
            }
        }
        #endregion

    }
}
