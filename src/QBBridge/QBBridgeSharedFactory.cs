/*
 * Builds the objects the bridge code shares: a company-file info repository backed by one XML file
 * in the user's local application data folder, and a single logger that writes error-level entries
 * to a log file in that same folder. Each call to GetCompanyFileInfoRepository creates a new
 * repository and persistence object, while GetLogger creates its logger once and returns the same
 * instance afterwards. FileRepositoryPersist reads and writes the repository's content as one
 * whole string and creates the folder before each access, so neither call depends on the folder
 * already existing.
 */
using System;
using System.IO;
using System.Threading;
using System.Linq;

namespace Intuit.IntuitSyncManager.QBBridge
{
    public static class QBBridgeSharedFactory
    {
        /// <summary>
        /// An unnamed Mutex is local to this process; a thread must own it to release it, so the
        /// wait and release in GetLogger happen on the same thread.
        /// </summary>
        private static System.Threading.Mutex createMutex = new System.Threading.Mutex();
        /// <summary>
        /// Stays null until the first GetLogger call; after that it holds the only logger this
        /// class hands out.
        /// </summary>
        private static ILogger qbBridgeLogger = null;

        /// <summary>
        /// Nothing is cached, so two calls give two separate repositories that read and write the
        /// same CFRegInfo.xml file.
        /// </summary>
        public static ICompanyFileInfoRepository GetCompanyFileInfoRepository()
        {
            string storageDirectory = GetDirectoryForCFRepository();
            FileRepositoryPersist filePersist = new FileRepositoryPersist(storageDirectory);
            CompanyFileInfoRepository cfRepository = new CompanyFileInfoRepository(filePersist);
            return cfRepository;
        }

        public static ILogger GetLogger()
        {
            // Double-checked creation: the outer test skips the mutex once the logger exists, and
            // the inner test stops a second thread that was waiting from building another logger.
            if (qbBridgeLogger == null)
            {
                try
                {
                    createMutex.WaitOne();
                    if (qbBridgeLogger == null)
                    {
                        string logFilePath = GetLogFilePath();
                        QBBridgeLogger logger = new QBBridgeLogger();
                        // The logger is assigned to the shared field only after Init has run, so
                        // the field never holds a logger that has not been initialised.
                        logger.Init(logFilePath, LogLevel.Error);
                        qbBridgeLogger = logger;
                    }
                }
                finally
                {
                    createMutex.ReleaseMutex();
                }
            }
            return qbBridgeLogger;
        }

        private static string GetDirectoryForCFRepository()
        {
            // Get environment directory for user.
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Append with context file folder.
            string[] pathParts = new string[] { appDataDir, "Intuit", "SyncManager" };
            // Aggregate folds the parts left to right, so three parts a, b, c become
            // Path.Combine(Path.Combine(a, b), c).
            string storageDirectory = pathParts.Aggregate(Path.Combine);

            return storageDirectory;
        }

        private static string GetLogFilePath()
        {
            // Get environment directory for user.
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Append with context file folder.
            string[] pathParts = new string[] { appDataDir, "Intuit", "SyncManager", "QBBridge.log" };
            // This uses the same folder as the repository, with the log file name added as a
            // fourth part.
            string logFilePath = pathParts.Aggregate(Path.Combine);

            return logFilePath;
        }
    }

    /// <summary>
    /// Stores the repository's content as a single text file named by RepositoryFilename inside the
    /// folder given to the constructor.
    /// </summary>
    class FileRepositoryPersist : ICompanyFileInfoRepositoryPersist
    {
        public const string RepositoryFilename = "CFRegInfo.xml";

        private string storageDirectory;

        public FileRepositoryPersist(string storageDirectory)
        {
            this.storageDirectory = storageDirectory;
        }

        public string GetPersistedInfo()
        {
            // Get directory for user.
            string filePath = GetPersistPath();

            // Read the information from context file.
            System.IO.Directory.CreateDirectory(storageDirectory);
            // When the file does not exist, the method returns an empty string instead of
            // throwing, so a first run starts with no stored content.
            string repositoryInfo = string.Empty;
            if (System.IO.File.Exists(filePath))
            {
                // ReadAllText detects the byte order mark, so the UTF-16 text written by
                // PersistInfo is decoded correctly here.
                repositoryInfo = System.IO.File.ReadAllText(filePath);
            }

            return repositoryInfo;
        }

        public void PersistInfo(string info)
        {
            // Get directory for user.
            string filePath = GetPersistPath();

            // Write the information to context file with encoding in Unicode (UTF-16).
            System.IO.Directory.CreateDirectory(storageDirectory);
            // WriteAllText replaces the whole file each time; nothing is appended or merged.
            System.IO.File.WriteAllText(filePath, info, System.Text.Encoding.Unicode);
        }

        private string GetPersistPath()
        {
            // Create full path to context file.
            string filePath = System.IO.Path.Combine(storageDirectory, RepositoryFilename);
            return filePath;
        }
    }
}
