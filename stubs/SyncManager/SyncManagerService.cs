// Stand-in for the Sync Manager service, the host program that SyncManagerServiceClient talks to.
// It keeps the company files set up with it in memory, runs their setup and syncs at once, and
// sends the progress and shutdown notices to the subscribed callbacks. It is hosted in the
// caller's own process, since Mono's named mutexes can't be seen across processes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.IO;
using System.Threading;

using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.Interfaces;

namespace Intuit.IntuitSyncManager.SyncManagerStandIn
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SyncManagerService : ISyncManagerService, IServiceBehavior, IErrorHandler
    {
        static readonly string SYNCMANAGER_READY_MUTEX = "NgCoreSyncManagerListening";

        private class CompanyFile
        {
            public FileSetupRequest SetupRequest;
            public QBDBSyncUserCredentials Credentials;
            public OAuthCredentials OAuthCredentials;
            public ScheduleState SyncState = ScheduleState.Active;
            public SyncExecutionStatus SyncStatus = SyncExecutionStatus.SyncNotRunning;
            public SyncType TypeOfSync = SyncType.InvalidSyncType;
            public DateTime SyncStartTime = FileSyncInfo.INVALID_DATETIME;
            public DateTime SyncEndTime = FileSyncInfo.INVALID_DATETIME;
            public int SyncIndex = FileSyncInfo.INVALID_SYNPROGRESS_INDEX;
        }

        private Dictionary<string, CompanyFile> companyFiles = new Dictionary<string, CompanyFile>(StringComparer.OrdinalIgnoreCase);
        // Subscribers are kept by session id: each call hands a new callback channel object for the same session.
        private Dictionary<string, Dictionary<string, ISyncManagerServiceCallback>> syncEventSubscribers = new Dictionary<string, Dictionary<string, ISyncManagerServiceCallback>>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, ISyncManagerServiceCallback> syncManagerEventSubscribers = new Dictionary<string, ISyncManagerServiceCallback>();
        private Dictionary<int, QBInstanceInfo> qbInstances = new Dictionary<int, QBInstanceInfo>();
        private Dictionary<int, string> upgradedCompanyFiles = new Dictionary<int, string>();
        private ServiceHost host;
        private Mutex listeningMutex;

        public int SyncPreferencesShownCount { get; private set; }

        public bool IsScheduleManual { get; private set; }

        public int SchedulerFrequency { get; private set; }

        public int SyncManagerEventSubscriberCount
        {
            get { lock (this.syncManagerEventSubscribers) { return this.syncManagerEventSubscribers.Count; } }
        }

        public QBInstanceInfo GetQBInstance(int processId)
        {
            QBInstanceInfo instanceInfo;
            lock (this.qbInstances)
            {
                this.qbInstances.TryGetValue(processId, out instanceInfo);
            }
            return instanceInfo;
        }

        public string GetUpgradedCompanyFile(int qbInstanceProcessId)
        {
            string pathToCompanyFile;
            lock (this.qbInstances)
            {
                this.upgradedCompanyFiles.TryGetValue(qbInstanceProcessId, out pathToCompanyFile);
            }
            return pathToCompanyFile;
        }

        #region Start and stop

        public void Start()
        {
            Uri address = new Uri(ServiceConstants.serviceNamedPipeURI);
            this.host = new ServiceHost(this);
            this.host.AddServiceEndpoint(typeof(ISyncManagerService),
                new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport),
                address,
                new Uri(string.Format("{0}://127.0.0.1{1}", address.Scheme, address.AbsolutePath)));
            this.host.Description.Behaviors.Add(this);
            this.host.Open();
            this.listeningMutex = new Mutex(false, SYNCMANAGER_READY_MUTEX);
        }

        public void Stop()
        {
            List<ISyncManagerServiceCallback> subscribers;
            lock (this.syncManagerEventSubscribers)
            {
                subscribers = new List<ISyncManagerServiceCallback>(this.syncManagerEventSubscribers.Values);
                this.syncManagerEventSubscribers.Clear();
            }
            foreach (ISyncManagerServiceCallback subscriber in subscribers)
            {
                subscriber.OnSyncManagerShuttingDown(SyncManagerShutDownReason.UserAction);
            }
            this.host.Close();
            this.listeningMutex.Close();
        }

        #endregion

        #region ISyncManagerService Members

        public void SetupCompanyFile(FileSetupRequest setupRequest, QBDBSyncUserCredentials syncDBUserCredentials, OAuthCredentials oauthcredentials)
        {
            if (null == setupRequest || null == syncDBUserCredentials || null == oauthcredentials)
            {
                throw new FileSetupSyncErrorException("Setup request and credentials can not be null", FileSetupSyncErrorCode.InvalidParameterValue);
            }
            if (!File.Exists(setupRequest.FilePath))
            {
                throw new FileSetupSyncErrorException(string.Format("{0} was not found", setupRequest.FilePath), FileSetupSyncErrorCode.FileNotFound);
            }

            lock (this.companyFiles)
            {
                if (this.companyFiles.ContainsKey(setupRequest.FilePath))
                {
                    throw new FileSetupSyncErrorException(string.Format("{0} is already set up", setupRequest.FilePath), FileSetupSyncErrorCode.FileAlreadyExistsWithSyncManager);
                }

                CompanyFile companyFile = new CompanyFile();
                companyFile.SetupRequest = setupRequest;
                companyFile.Credentials = syncDBUserCredentials;
                companyFile.OAuthCredentials = oauthcredentials;
                this.companyFiles.Add(setupRequest.FilePath, companyFile);
            }

            this.SendProgress(setupRequest.FilePath, Phase.Setup, PhaseStatus.Start, 0);
            this.SendProgress(setupRequest.FilePath, Phase.Setup, PhaseStatus.Complete, 100);
        }

        public void SubscribeForSyncEvents(string companyfilePath)
        {
            lock (this.syncEventSubscribers)
            {
                Dictionary<string, ISyncManagerServiceCallback> subscribers;
                if (!this.syncEventSubscribers.TryGetValue(companyfilePath, out subscribers))
                {
                    subscribers = new Dictionary<string, ISyncManagerServiceCallback>();
                    this.syncEventSubscribers.Add(companyfilePath, subscribers);
                }
                subscribers[OperationContext.Current.SessionId] = OperationContext.Current.GetCallbackChannel<ISyncManagerServiceCallback>();
            }
        }

        public void UnSubscribeForSyncEvents(string companyfilePath)
        {
            lock (this.syncEventSubscribers)
            {
                Dictionary<string, ISyncManagerServiceCallback> subscribers;
                if (this.syncEventSubscribers.TryGetValue(companyfilePath, out subscribers))
                {
                    subscribers.Remove(OperationContext.Current.SessionId);
                }
            }
        }

        public void SubscribeForSyncManagerEvents()
        {
            lock (this.syncManagerEventSubscribers)
            {
                this.syncManagerEventSubscribers[OperationContext.Current.SessionId] = OperationContext.Current.GetCallbackChannel<ISyncManagerServiceCallback>();
            }
        }

        public void UnSubscribeForSyncManagerEvents()
        {
            lock (this.syncManagerEventSubscribers)
            {
                this.syncManagerEventSubscribers.Remove(OperationContext.Current.SessionId);
            }
        }

        public FileSyncInfo GetFileInfo(string FilePath)
        {
            lock (this.companyFiles)
            {
                CompanyFile companyFile;
                if (!this.companyFiles.TryGetValue(FilePath, out companyFile))
                {
                    return new FileSyncInfo(FilePath, FileSetupStatus.InvalidFileSetupStatus);
                }

                return new FileSyncInfo(FilePath, FileSetupStatus.SetupNotinProgress, companyFile.SyncStatus,
                    companyFile.Credentials.SyncDBUserId, companyFile.SyncState, companyFile.TypeOfSync,
                    companyFile.SyncStartTime, companyFile.SyncEndTime, companyFile.SyncEndTime,
                    companyFile.SyncIndex, FileSyncInfo.NO_ERROR, null, null);
            }
        }

        public StartSyncRequestReturnCodes StartSyncForCompanyFile(string companyfilePath)
        {
            CompanyFile companyFile;
            lock (this.companyFiles)
            {
                if (!this.companyFiles.TryGetValue(companyfilePath, out companyFile))
                {
                    return StartSyncRequestReturnCodes.FileDoesnotExist;
                }
                if (companyFile.SyncState == ScheduleState.Inactive)
                {
                    return StartSyncRequestReturnCodes.FileNotActive;
                }
                companyFile.SyncStatus = SyncExecutionStatus.SyncRunning;
                companyFile.SyncStartTime = DateTime.Now;
            }

            this.SendProgress(companyfilePath, Phase.Sync, PhaseStatus.Start, 0);

            lock (this.companyFiles)
            {
                companyFile.TypeOfSync = companyFile.SyncIndex == FileSyncInfo.INVALID_SYNPROGRESS_INDEX ? SyncType.Initial : SyncType.Incremental;
                companyFile.SyncIndex++;
                companyFile.SyncEndTime = DateTime.Now;
                companyFile.SyncStatus = SyncExecutionStatus.SyncCompleted;
            }

            this.SendProgress(companyfilePath, Phase.Sync, PhaseStatus.Complete, 100);
            return StartSyncRequestReturnCodes.SyncStartedSuccessfully;
        }

        public void ShowSyncPreferences()
        {
            // The real service opens its preferences window; the stand-in has none.
            this.SyncPreferencesShownCount++;
        }

        public IPPUserInfo GetSyncUserInformation(string companyfilePath)
        {
            lock (this.companyFiles)
            {
                CompanyFile companyFile;
                if (!this.companyFiles.TryGetValue(companyfilePath, out companyFile))
                {
                    return null;
                }

                string userId = companyFile.Credentials.SyncDBUserId;
                return new IPPUserInfo(companyFile.OAuthCredentials.AccessKey, true, userId, null,
                    userId, null, null, companyFile.OAuthCredentials.ConsumerKey);
            }
        }

        public void RegisterQBInstanceInformation(QBInstanceInfo instanceInfo)
        {
            lock (this.qbInstances)
            {
                this.qbInstances[instanceInfo.ProcessId] = instanceInfo;
            }
        }

        public void UnregisterQBInstanceInformation(int qbInstanceProcessId)
        {
            lock (this.qbInstances)
            {
                this.qbInstances.Remove(qbInstanceProcessId);
            }
        }

        public void NotifyCompanyFileUpgraded(int qbInstanceProcessId, string pathToCompanyFile)
        {
            lock (this.qbInstances)
            {
                this.upgradedCompanyFiles[qbInstanceProcessId] = pathToCompanyFile;
            }
        }

        public bool ClearSyncSettings(string pathToCompanyFile, string displayName)
        {
            lock (this.companyFiles)
            {
                return this.companyFiles.Remove(pathToCompanyFile);
            }
        }

        public bool EnableDisableCompanyFile(string pathToCompanyFile, bool enable)
        {
            lock (this.companyFiles)
            {
                CompanyFile companyFile;
                if (!this.companyFiles.TryGetValue(pathToCompanyFile, out companyFile))
                {
                    return false;
                }
                companyFile.SyncState = enable ? ScheduleState.Active : ScheduleState.Inactive;
                return true;
            }
        }

        public bool SetScheduleStateToManual(bool setToManual)
        {
            this.IsScheduleManual = setToManual;
            return true;
        }

        public bool SetSchedulerFrequency(int seconds)
        {
            if (seconds <= 0)
            {
                return false;
            }
            this.SchedulerFrequency = seconds;
            return true;
        }

        #endregion

        private void SendProgress(string companyFilePath, Phase phase, PhaseStatus phaseStatus, int percentProgress)
        {
            List<ISyncManagerServiceCallback> subscribers;
            lock (this.syncEventSubscribers)
            {
                Dictionary<string, ISyncManagerServiceCallback> fileSubscribers;
                if (!this.syncEventSubscribers.TryGetValue(companyFilePath, out fileSubscribers))
                {
                    return;
                }
                subscribers = new List<ISyncManagerServiceCallback>(fileSubscribers.Values);
            }

            SyncProgressEventArgs progressInfo = new SyncProgressEventArgs();
            progressInfo.file = companyFilePath;
            progressInfo.phase = phase;
            progressInfo.phasestatus = phaseStatus;
            progressInfo.percentProgress = percentProgress;
            progressInfo.progressMessage = string.Format("{0} {1}", phase, phaseStatus);
            foreach (ISyncManagerServiceCallback subscriber in subscribers)
            {
                subscriber.OnUpdateReceived(progressInfo);
            }
        }

        #region IErrorHandler Members

        public bool HandleError(Exception error)
        {
            return error is FileSetupSyncErrorException;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            FileSetupSyncErrorException setupError = error as FileSetupSyncErrorException;
            if (null == setupError)
            {
                return;
            }

            // The fault travels with the reply action of the call, the one action the client's waiting call accepts.
            MessageFault messageFault = MessageFault.CreateFault(FaultCode.CreateSenderFaultCode("FileSetupSyncError", string.Empty),
                new FaultReason(setupError.Message), setupError);
            fault = Message.CreateMessage(version, messageFault,
                string.Format("{0}Response", OperationContext.Current.IncomingMessageHeaders.Action));
        }

        #endregion

        #region IServiceBehavior Members

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                channelDispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        #endregion
    }
}
