using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using Intuit.IntuitSyncManager.SyncManagerServiceConsumer;
using Intuit.IntuitSyncManager.SyncManagerStandIn;
using Xunit;

namespace Intuit.IntuitSyncManager.Tests
{
    /// <summary>
    /// Each test runs the client against a Sync Manager stand-in of its own, hosted in this process on the
    /// service's address. Connected clients are not disposed but in the test of Dispose: under Mono that waits out the close timeout.
    /// </summary>
    [Collection("SyncManagerService")]
    public class SyncManagerServiceClientTests : IDisposable
    {
        private SyncManagerService syncManager;
        private string companyFile;
        private bool syncManagerStopped;

        public SyncManagerServiceClientTests()
        {
            this.syncManager = new SyncManagerService();
            this.syncManager.Start();
            // A GUID in "N" format (32 hex digits, no hyphens) gives every test its own path, so
            // tests never share a file.
            this.companyFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".qbw");
            // The file must exist on disk, since setting up a missing file fails with
            // FileNotFound.
            File.WriteAllText(this.companyFile, "company file");
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is already gone, which covers the test that
            // deletes it first.
            File.Delete(this.companyFile);
            if (!this.syncManagerStopped)
            {
                this.syncManager.Stop();
            }
        }

        private FileSetupRequest SetupRequest()
        {
            return new FileSetupRequest("9130347", this.companyFile, "Test Company", new QBVersionInfo(33, 0, 1, 5));
        }

        /// <summary>
        /// The credential values here are the ones SyncUserComesFromWhatSetupReceived expects back.
        /// </summary>
        private SyncManagerServiceClient SetUpCompanyFile()
        {
            SyncManagerServiceClient client = new SyncManagerServiceClient();
            client.SetupCompanyFile(this.SetupRequest(), new QBDBSyncUserCredentials("syncuser", "secret"),
                new OAuthCredentials { ConsumerKey = "consumer", ConsumerKeySecret = "cs", AccessKey = "access", AccessKeySecret = "as" });
            return client;
        }

        [Fact]
        public void SetupRaisesProgressAndSetupCompleted()
        {
            SyncManagerServiceClient client = new SyncManagerServiceClient();
            List<SyncProgressEventArgs> progress = new List<SyncProgressEventArgs>();
            ManualResetEvent setupCompleted = new ManualResetEvent(false);
            // Handlers are attached before SetupCompanyFile so no early progress event is missed.
            client.SyncProgressEvent += (sender, e) => progress.Add(e);
            client.SetupCompletedEvent += (sender, e) => setupCompleted.Set();

            // Empty OAuth credentials are enough for setup to complete.
            client.SetupCompanyFile(this.SetupRequest(), new QBDBSyncUserCredentials("syncuser", "secret"), new OAuthCredentials());

            // If the event never fires, WaitOne returns false after 10 seconds and the test fails
            // instead of hanging.
            Assert.True(setupCompleted.WaitOne(10000));
            // With no progress events, progress[0] throws and fails the test; otherwise the first
            // event is the Setup phase and the last is Complete for this file.
            Assert.Equal(Phase.Setup, progress[0].phase);
            Assert.Equal(PhaseStatus.Complete, progress[progress.Count - 1].phasestatus);
            Assert.Equal(this.companyFile, progress[progress.Count - 1].file);
        }

        [Fact]
        public void SetupOfAMissingFileThrowsFileNotFound()
        {
            File.Delete(this.companyFile);

            FileSetupSyncErrorException error = Assert.Throws<FileSetupSyncErrorException>(() => this.SetUpCompanyFile());
            Assert.Equal(FileSetupSyncErrorCode.FileNotFound, error.errorCode);
        }

        [Fact]
        public void SyncRaisesSyncCompletedAndIsRecordedInFileInfo()
        {
            SyncManagerServiceClient client = this.SetUpCompanyFile();
            // Once setup has returned, the file reports SetupNotinProgress.
            Assert.Equal(FileSetupStatus.SetupNotinProgress, client.GetFileInfo(this.companyFile).SetupStatus);
            ManualResetEvent syncCompleted = new ManualResetEvent(false);
            client.SyncCompletedEvent += (sender, e) => syncCompleted.Set();

            Assert.Equal(StartSyncRequestReturnCodes.SyncStartedSuccessfully, client.StartSyncForCompanyFile(this.companyFile));
            Assert.True(syncCompleted.WaitOne(10000));
            // The first sync of a newly set-up file is recorded as Initial.
            Assert.Equal(SyncType.Initial, client.GetFileInfo(this.companyFile).TypeOfSync);

            // The return code is not checked, but the info read right after must already show an
            // Incremental, completed sync.
            client.StartSyncForCompanyFile(this.companyFile);
            FileSyncInfo info = client.GetFileInfo(this.companyFile);
            Assert.Equal(SyncType.Incremental, info.TypeOfSync);
            Assert.Equal(SyncExecutionStatus.SyncCompleted, info.SyncStatus);
            // The sync must have a real start time past INVALID_DATETIME and must end no earlier
            // than it started.
            Assert.True(info.SyncEndTime >= info.SyncStartTime && info.SyncStartTime > FileSyncInfo.INVALID_DATETIME);
            // An unknown path gives FileDoesnotExist rather than an exception.
            Assert.Equal(StartSyncRequestReturnCodes.FileDoesnotExist, client.StartSyncForCompanyFile(this.companyFile + ".missing"));
        }

        [Fact]
        public void FileInfoOfAnUnknownFileIsInvalid()
        {
            SyncManagerServiceClient client = new SyncManagerServiceClient();

            // The file exists on disk but was never set up, so its status is
            // InvalidFileSetupStatus.
            Assert.Equal(FileSetupStatus.InvalidFileSetupStatus, client.GetFileInfo(this.companyFile).SetupStatus);
        }

        [Fact]
        public void SyncUserComesFromWhatSetupReceived()
        {
            SyncManagerServiceClient client = this.SetUpCompanyFile();

            IPPUserInfo user = client.GetSyncUserInformation(this.companyFile);
            // LoginId comes from the sync-user name and AuthId from the OAuth AccessKey. A path
            // never set up yields null.
            Assert.Equal("syncuser", user.LoginId);
            Assert.Equal("access", user.AuthId);
            Assert.Null(client.GetSyncUserInformation(this.companyFile + ".missing"));
        }

        [Fact]
        public void ShowSyncPreferencesReachesTheSyncManager()
        {
            new SyncManagerServiceClient().ShowSyncPreferences();

            Assert.Equal(1, this.syncManager.SyncPreferencesShownCount);
        }

        [Fact]
        public void QBInstanceRegistrationAndUpgradeNoticeReachTheSyncManager()
        {
            SyncManagerServiceClient client = new SyncManagerServiceClient();
            // The current process id serves as the key for this instance registration.
            int processId = Process.GetCurrentProcess().Id;

            client.RegisterQBInstanceInformation(new QBInstanceInfo(processId, 33, "Enterprise"));
            // Polled because registration need not be recorded before the call returns.
            Assert.True(SpinWait.SpinUntil(() => this.syncManager.GetQBInstance(processId) != null, 10000));
            Assert.Equal("Enterprise", this.syncManager.GetQBInstance(processId).Stratum);

            client.NotifyCompanyFileUpgraded(processId, this.companyFile);
            Assert.True(SpinWait.SpinUntil(() => this.syncManager.GetUpgradedCompanyFile(processId) == this.companyFile, 10000));

            client.UnregisterQBInstanceInformation(processId);
            Assert.True(SpinWait.SpinUntil(() => this.syncManager.GetQBInstance(processId) == null, 10000));
        }

        [Fact]
        public void DisabledFileDoesNotSyncUntilEnabled()
        {
            SyncManagerServiceClient client = this.SetUpCompanyFile();

            Assert.True(client.EnableDisableCompanyFile(this.companyFile, false));
            // A disabled file is refused with FileNotActive until it is enabled again.
            Assert.Equal(StartSyncRequestReturnCodes.FileNotActive, client.StartSyncForCompanyFile(this.companyFile));
            Assert.True(client.EnableDisableCompanyFile(this.companyFile, true));
            Assert.Equal(StartSyncRequestReturnCodes.SyncStartedSuccessfully, client.StartSyncForCompanyFile(this.companyFile));
            // Enabling or disabling an unknown path returns false.
            Assert.False(client.EnableDisableCompanyFile(this.companyFile + ".missing", false));
        }

        [Fact]
        public void ClearedFileIsForgotten()
        {
            SyncManagerServiceClient client = this.SetUpCompanyFile();

            Assert.True(client.ClearSyncSettings(this.companyFile, "Test Company"));
            Assert.Equal(FileSetupStatus.InvalidFileSetupStatus, client.GetFileInfo(this.companyFile).SetupStatus);
            // A second clear finds nothing left and returns false.
            Assert.False(client.ClearSyncSettings(this.companyFile, "Test Company"));
        }

        [Fact]
        public void SchedulerSettingsAreKept()
        {
            SyncManagerServiceClient client = new SyncManagerServiceClient();

            Assert.True(client.SetScheduleStateToManual(true));
            Assert.True(this.syncManager.IsScheduleManual);
            Assert.True(client.SetSchedulerFrequency(3600));
            // A frequency of 0 is rejected, and the stored value stays at 3600.
            Assert.False(client.SetSchedulerFrequency(0));
            Assert.Equal(3600, this.syncManager.SchedulerFrequency);
        }

        [Fact]
        public void NewClientSubscribesForSyncManagerEvents()
        {
            new SyncManagerServiceClient();

            Assert.Equal(1, this.syncManager.SyncManagerEventSubscriberCount);
        }

        [Fact]
        public void DisposedClientRefusesFurtherCalls()
        {
            SyncManagerServiceClient client = this.SetUpCompanyFile();

            client.Dispose();

            // After Dispose, any further call throws ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => client.GetFileInfo(this.companyFile));
        }

        [Fact]
        public void ClientMadeWhileNoSyncManagerRunsFailsToStartIt()
        {
            this.syncManager.Stop();
            this.syncManagerStopped = true;

            Assert.Throws<SyncManagerFailedToStartException>(() => new SyncManagerServiceClient());
        }
    }
}
