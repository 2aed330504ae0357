/*
 * Defines the session-based WCF duplex contract that clients use to set up company files, start
 * and subscribe to syncs, change sync settings and register running instances, plus the callback
 * contract the service uses to push progress and shutdown notices back.
 */
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.Interfaces
{
    /// <summary>
    /// SessionMode.Required makes WCF reject bindings that cannot hold a session, and the callback
    /// contract means a client must supply an ISyncManagerServiceCallback implementation when it
    /// opens the channel.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ISyncManagerServiceCallback))]
    public interface ISyncManagerService
    {
        /// <summary>
        /// Setup failures can reach the client as a typed fault carrying
        /// FileSetupSyncErrorException; no other operation here declares a fault contract.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(FileSetupSyncErrorException))]
        void SetupCompanyFile(FileSetupRequest setupRequest, QBDBSyncUserCredentials syncDBUserCredentials, OAuthCredentials oauthcredentials);

        [OperationContract]
        void SubscribeForSyncEvents(string companyfilePath);

        [OperationContract]
        void UnSubscribeForSyncEvents(string companyfilePath);

        [OperationContract]
        void SubscribeForSyncManagerEvents();

        [OperationContract]
        void UnSubscribeForSyncManagerEvents();

        [OperationContract]
        FileSyncInfo GetFileInfo(string FilePath);

        [OperationContract]
        StartSyncRequestReturnCodes StartSyncForCompanyFile(string companyfilePath);

        [OperationContract]
        void ShowSyncPreferences();

        [OperationContract]
        IPPUserInfo GetSyncUserInformation(string companyfilePath);

        /// <summary>
        /// One-way operations return once the message is sent, so the caller gets no result and
        /// sees no service-side exception.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RegisterQBInstanceInformation(QBInstanceInfo instanceInfo);

        [OperationContract(IsOneWay = true)]
        void UnregisterQBInstanceInformation(int qbInstanceProcessId);
        
        [OperationContract(IsOneWay = true)]
        void NotifyCompanyFileUpgraded(int qbInstanceProcessId, string pathToCompanyFile);

        [OperationContract]
        bool ClearSyncSettings(string pathToCompanyFile, string displayName);

        [OperationContract]
        bool EnableDisableCompanyFile(string pathToCompanyFile, bool enable);

        [OperationContract]
        bool SetScheduleStateToManual(bool setToManual);

        [OperationContract]
        bool SetSchedulerFrequency(int seconds);
    }

    public interface ISyncManagerServiceCallback
    {
        /// <summary>
        /// Both callbacks are one-way, so the service does not wait for the client to handle an
        /// update or a shutdown notice.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void OnUpdateReceived(SyncProgressEventArgs syncProgressInfo);

        [OperationContract(IsOneWay = true)]
        void OnSyncManagerShuttingDown(SyncManagerShutDownReason reason);
    }
}
