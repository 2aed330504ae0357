using System;
using System.IO;
using Xunit;

namespace Intuit.IntuitSyncManager.Tests
{
    /// <summary>
    /// Points the local application data folder at a temporary folder for the tests that read or write
    /// SyncEnvironments.xml, CFRegInfo.xml and QBBridge.log, and removes it afterwards.
    /// </summary>
    public class LocalAppDataFixture : IDisposable
    {
        /// <summary>
        /// May be null. Restoring null removes the variable again.
        /// </summary>
        private string previousDataHome;

        public LocalAppDataFixture()
        {
            this.previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            this.DataHome = Path.Combine(Path.GetTempPath(), "SyncManagerClientLibTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.DataHome);
            // Set before the folder lookup below. Where the runtime takes LocalApplicationData
            // from XDG_DATA_HOME, as on Unix, this places SyncManagerFolder under DataHome.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.DataHome);
            this.SyncManagerFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Intuit", "SyncManager");
        }

        public string DataHome { get; private set; }

        public string SyncManagerFolder { get; private set; }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.previousDataHome);
            // Recursive, so everything the tests wrote under DataHome goes with it.
            Directory.Delete(this.DataHome, true);
        }
    }

    /// <summary>
    /// xUnit creates one fixture for all classes in this collection and runs them one after
    /// another. This matters because they share a process-wide environment variable and files.
    /// </summary>
    [CollectionDefinition("LocalAppData")]
    public class LocalAppDataCollection : ICollectionFixture<LocalAppDataFixture>
    {
    }
}
