using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Globalization;

namespace Intuit.IntuitSyncManager.QBBridge
{
    /// <summary>
    /// A simple file based logger implementation.  Provides methods to log messages at different levels.
    /// Uses a named mutex to serialize log writes when the logger instance is used from multiple processes.
    /// </summary>
    class QBBridgeLogger : ILogger
    {
        /// <summary>
        /// 5 * 1024 * 1024 bytes. Size is checked only in Init, so the file can grow past this
        /// while the logger runs.
        /// </summary>
        const long MaxLogSize = 5242880;    // 5MB

        string pathToLogFile;   
        LogLevel logLevel;      // Whether to log informational message / warnings / errors
        int processId;          // Process Id of current process

        bool initSucceeded;     // false initially, set to true once Init succeeds
        Mutex logSyncMutex;     // Used to synchronize log writes done to the same file by multiple instances

        public QBBridgeLogger()
        {
            initSucceeded = false;
            // The mutex name is fixed, so every logger on the machine namespace shares it, even
            // when writing to different files.
            logSyncMutex = new Mutex(false, "LogSyncMutex");
        }

        #region ILogger Members

        public void Init(string pathToLogFile, LogLevel logLevel)
        {
            this.pathToLogFile = pathToLogFile;
            this.logLevel = logLevel;
            this.processId = Process.GetCurrentProcess().Id;

            try
            {
                // Ensure the log file directory exists
                string logDir = Path.GetDirectoryName(pathToLogFile);
                Directory.CreateDirectory(logDir);
                // BackupLogFile swallows its own errors, so a failed rollover never stops init.
                // Only a directory failure leaves the logger disabled.
                BackupLogFile(pathToLogFile);
                this.initSucceeded = true;
            }
            catch (Exception)
            { }
        }

        static private void BackupLogFile(string pathToLogFile)
        {
            try
            {
                FileInfo logFile = new FileInfo(pathToLogFile);
                if (logFile != null && logFile.Exists && logFile.Length > MaxLogSize)
                {
                    string path = Path.GetDirectoryName(pathToLogFile);
                    string logFileName = Path.GetFileName(pathToLogFile);

                    // The suffix is the current tick count in hex, e.g. "bridge.log.<hex ticks>".
                    // Each rollover gets a new name.
                    string backupFileName = string.Format("{0}.{1}", logFileName,  DateTime.Now.Ticks.ToString("X", CultureInfo.InvariantCulture));
                    string backupFilePath = Path.Combine(path, backupFileName);

                    // This copies, overwriting any file of that name, and then deletes. If the
                    // delete fails, the oversized file stays in use.
                    logFile.CopyTo(backupFilePath, true);
                    logFile.Delete();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// LogDebug ignores logLevel and writes whenever Init succeeded.
        /// </summary>
        public void LogDebug(string source, string message, params object[] args)
        {
            this.WriteToFile(source, message, args);
        }

        public void LogInfo(string source, string message, params object[] args)
        {
            // logLevel is a set of flags. Each level is tested on its own, so Error can be on
            // while Info is off.
            if ((this.logLevel & LogLevel.Info) == LogLevel.Info)
            {
                this.WriteToFile(source, message, args);
            }
        }

        public void LogWarning(string source, string message, params object[] args)
        {
            if ((this.logLevel & LogLevel.Warning) == LogLevel.Warning)
            {
                this.WriteToFile(source, message, args);
            }
        }

        public void LogError(string source, string message, params object[] args)
        {
            if ((this.logLevel & LogLevel.Error) == LogLevel.Error)
            {
                this.WriteToFile(source, message, args);
            }
        }

        #endregion

        private void WriteToFile(string source, string message, params object[] args)
        {
            // File not properly configured, cannot write to it
            if (!this.initSucceeded)
            {
                return;
            }

            bool mutexAcquired = false;
            try
            {
                string logMessage = message;

                // Render provided message, if we have something
                if (args != null && args.Length > 0)
                {
                    // Messages with no args are written as is, so literal braces are safe there. A
                    // bad format with args throws, and the line is dropped.
                    logMessage = string.Format(message, args);
                }

                // Tab separated: timestamp, process id, source, message.
                string logMessageToWrite = string.Format("{0}\t{1}\t{2}\t{3}", DateTime.Now.ToString("dd-MM-yyyy;HH:mm:ss.fff;%K"), this.processId, source, logMessage);

                // Wait up to 10 seconds for other writers. On timeout the line is dropped
                // silently.
                mutexAcquired = this.logSyncMutex.WaitOne(10000);
                if (mutexAcquired)
                {
                    using (StreamWriter sw = new StreamWriter(this.pathToLogFile, true, Encoding.Default))
                    {
                        sw.WriteLine(logMessageToWrite);
                    }
                }
            }
            catch (Exception)
            {
                // No-op
            }
            finally
            {
                // ReleaseMutex throws if this thread does not own the mutex, so release only after
                // a successful wait.
                if (mutexAcquired)
                {
                    this.logSyncMutex.ReleaseMutex();
                }
            }
        }
    }
}
