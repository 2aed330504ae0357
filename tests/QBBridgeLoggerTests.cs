/*
 * Reads QBBridge.log in the fixture's SyncManager folder, which every test of this collection can
 * write into.
 */
using System.IO;
using Intuit.IntuitSyncManager.QBBridge;
using Xunit;

namespace Intuit.IntuitSyncManager.Tests
{
    [Collection("LocalAppData")]
    public class QBBridgeLoggerTests
    {
        private LocalAppDataFixture localAppData;

        public QBBridgeLoggerTests(LocalAppDataFixture localAppData)
        {
            this.localAppData = localAppData;
        }

        [Fact]
        public void LoggedMessageLandsInQBBridgeLogWithItsSource()
        {
            QBBridgeSharedFactory.GetLogger().LogError("LoggerTests", "company file {0} failed with {1}", "a.qbw", 42);

            string log = File.ReadAllText(Path.Combine(this.localAppData.SyncManagerFolder, "QBBridge.log"));
            // The source and the formatted message, with {0} and {1} filled in, are expected to
            // follow tabs.
            Assert.Contains("\tLoggerTests\tcompany file a.qbw failed with 42", log);
        }

        [Fact]
        public void ErrorLevelLeavesOutInfoAndWarnings()
        {
            QBBridgeSharedFactory.GetLogger().LogInfo("LoggerTests", "info at error level");
            QBBridgeSharedFactory.GetLogger().LogWarning("LoggerTests", "warning at error level");
            QBBridgeSharedFactory.GetLogger().LogError("LoggerTests", "error at error level");

            string log = File.ReadAllText(Path.Combine(this.localAppData.SyncManagerFolder, "QBBridge.log"));
            Assert.Contains("error at error level", log);
            // This expects the logger at error level, dropping info and warnings. It holds only
            // while no other test logs these texts.
            Assert.DoesNotContain("info at error level", log);
            Assert.DoesNotContain("warning at error level", log);
        }
    }
}
