/*
 * A process-wide, lazily created instance that reads an environment XML file, parses it and
 * exposes the selected environment's name, production flag and per-service URIs. The file is read
 * from the user's local application data folder, unless FilenameInternal gives another path.
 * Reading happens once, in the constructor under the mutex, and Reset drops the instance so the
 * next access to Current reads the file again.
 */
using System;
using System.IO;
using System.Linq;
using Intuit.IntuitSyncManager.SyncServicesConfig;
using System.Threading;

namespace Intuit.IntuitSyncManager.SyncServicesConfig
{
    public class EnvConfig
    {
        private static EnvConfig instance = null;
        private static System.Threading.Mutex createMutex = new System.Threading.Mutex();
        /// <summary>
        /// This is read only when an instance is constructed, so a change takes effect on the first
        /// Current access or after Reset.
        /// </summary>
        public static string FilenameInternal = null;
 
        public static void Reset()
        {
            instance = null;
        }
        public static EnvConfig Current
        {
            get
            {
                if (instance == null)
                {
                    try
                    {
                        createMutex.WaitOne(); // only on one thread at a time within a process
                        if (instance == null)
                        {
                            // Construction reads and parses the file inside the mutex, so only one
                            // thread does that work.
                            instance = new EnvConfig();
                        }
                    }
                    finally
                    {
                        createMutex.ReleaseMutex();
                    }
                }

                return instance;
            }
        }

        SyncServiceUrlProvider configProvider;
        

        private EnvConfig()
        {
            // This is an empty string when the file is missing or could not be read, and it is
            // passed to the parser as is.
            string syncConfigXmlString = ReadSyncEnvironmentsFile();
            EnvConfigParser parser = new EnvConfigParser(syncConfigXmlString);

            configProvider = new SyncServiceUrlProvider(parser.SelectedEnvironment);
        }

        private string ReadSyncEnvironmentsFile()
        {
            string contents = string.Empty;

            try
            {
                // Get environment directory for user.
                string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Append with context file folder.
                string[] pathParts = new string[] { appDataDir, "Intuit", "SyncManager", "SyncEnvironments.xml" };
                string pathToConfigFile = pathParts.Aggregate(Path.Combine);

                // A non-empty override replaces the default path entirely instead of being
                // combined with it.
                if (!String.IsNullOrEmpty(EnvConfig.FilenameInternal))
                {
                    pathToConfigFile = EnvConfig.FilenameInternal;
                }
                if (File.Exists(pathToConfigFile))
                {
                    contents = File.ReadAllText(pathToConfigFile);
                }
            }
            catch (Exception)
            {
            }

            return contents;
        }

        public string ConfigurationName
        {
            get { return configProvider.ConfigurationName; }
        }

        public bool IsProduction
        {
            get { return configProvider.IsProduction; }
        }

        /// <summary>
        /// Looks up a service's URI in the provider built from the selected environment; the lookup
        /// rules belong to SyncServiceUrlProvider.
        /// </summary>
        public Uri this[SyncService service]
        {
            get { return configProvider[service];  }
        }
    }
}
