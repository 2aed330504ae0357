/*
 * Wraps a WCF duplex named-pipe channel to a separate service process and exposes its operations
 * and callback notifications as plain methods and events. Before a remote call, most public
 * methods ensure the service process is running. A process counts as running when its named ready
 * mutex exists; if it does not, the client starts the executable whose path is stored in the
 * registry and polls for the mutex. The channel is created lazily and reuses one channel factory;
 * the file paths subscribed for events are recorded so they can be subscribed again on a new
 * channel after a fault. Callbacks from the service arrive through the nested callback class and
 * are raised as this object's events. A fault, a shutdown notice or Dispose drops the current
 * channel, so the next call builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Net.Security;
using Microsoft.Win32;

using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.Interfaces;

namespace Intuit.IntuitSyncManager.SyncManagerServiceConsumer
{
    public class SyncManagerServiceClient : IDisposable
    {
        #region Constant strings

        /// <summary>
        /// This is a budget in milliseconds that counts only the sleeps. Each failed check adds
        /// WAIT_STEP, so 60000 / 1000 allows at most 60 checks after the process is started.
        /// </summary>
        static int WAIT_TIMEOUT_FOR_SYNCMANAGER = 60000; //60s
        static int WAIT_STEP = 1000;
        static readonly string REGISTRYKEY_FOR_SYNCMANAGER_EXE = @"SOFTWARE\Intuit\SyncManager";
        /// <summary>
        /// The existence of this named mutex is the only signal the code uses to decide that the
        /// service process is ready to accept connections.
        /// </summary>
        static readonly string SYNCMANAGER_READY_MUTEX = "NgCoreSyncManagerListening";

        #endregion

        #region SyncCallBackImpl class implements ISyncManagerServiceCallback to receive event raised in the Service process

        /// <summary>
        /// With UseSynchronizationContext set to false, callbacks run on WCF threads instead of
        /// being posted to the opening thread's synchronization context. The public events can
        /// therefore fire on a worker thread.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        private class SyncCallBackImpl : ISyncManagerServiceCallback
        {
            /// <summary>
            /// This back-reference lets the callback forward each notification into the owning
            /// client's private handlers.
            /// </summary>
            private SyncManagerServiceClient m_creator;

            public SyncCallBackImpl(SyncManagerServiceClient creator)
            {
                m_creator = creator;
            }

            public void OnUpdateReceived(SyncProgressEventArgs syncProgressInfo)
            {
                m_creator.OnUpdateReceived(syncProgressInfo);
            }

            public void OnSyncManagerShuttingDown(SyncManagerShutDownReason reason)
            {
                m_creator.OnSyncManagerShuttingDown(reason);
            }
        }

        #endregion

        #region Private data members

        private SyncCallBackImpl callBackObject;
        /// <summary>
        /// Created once and kept across channel faults; only Dispose aborts it.
        /// </summary>
        private DuplexChannelFactory<ISyncManagerService> channelFactory;
        /// <summary>
        /// Null whenever there is no live channel. CleanUp and OnSyncManagerShuttingDown take it
        /// with Interlocked.Exchange, so only one of them handles a given channel.
        /// </summary>
        private ISyncManagerService syncService;
        private bool disposed;
        
        #endregion

        #region Public Events

        public event EventHandler<SyncProgressEventArgs> SyncProgressEvent;
        public event EventHandler<SyncProgressEventArgs> SetupCompletedEvent;
        public event EventHandler<SyncProgressEventArgs> SyncCompletedEvent;
        public event EventHandler<SyncManagerShutDownEventArgs> SyncManagerShuttingDown;

        #endregion
             
        /// <summary>
        /// Holds the file paths subscribed for sync events on the current channel, each path once.
        /// Access is locked because callbacks and fault handling can run on other threads.
        /// </summary>
        List<string> fileSubscriptionList = new List<string>();
        
        #region Contructor
        /// <summary>
        /// Throws SyncManagerFailedToStartException if the service process cannot be found or
        /// started within the wait budget.
        /// </summary>
        public SyncManagerServiceClient()
        {
            InitSyncManagerServiceClient();
        }
        #endregion

        #region Private function

        void InitSyncManagerServiceClient()
        {
            // The running check happens on every call, even when a channel already exists, so a
            // process that stopped is started again.
            if(!EnsureSyncManagerRunning())
               throw new SyncManagerFailedToStartException(SyncManagerClientLibDefs.TimeoutWaitingForSyncManager);
            if(null == syncService)
            {
                if (null == channelFactory)
                {
                    callBackObject = new SyncCallBackImpl(this);
                    channelFactory = new DuplexChannelFactory<ISyncManagerService>(
                        callBackObject,
                        new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport),
                        new EndpointAddress(ServiceConstants.serviceNamedPipeURI));
                }
                // Manager-level events are subscribed first, then each recorded file path is
                // subscribed again. After a fault CleanUp keeps the list, so the new channel
                // receives the same file events as the old one.
                syncService = channelFactory.CreateChannel();
                syncService.SubscribeForSyncManagerEvents();
                lock (fileSubscriptionList)
                {
                    // the files subscribed on a channel that faulted are subscribed on the new one
                    foreach (string filePath in fileSubscriptionList)
                    {
                        syncService.SubscribeForSyncEvents(filePath);
                    }
                }
                ((IClientChannel)syncService).Faulted += new EventHandler(SyncManagerServiceClient_Faulted);
            }
        }

        void SyncManagerServiceClient_Faulted(object sender, EventArgs e)
        {
            // CleanUp sets syncService to null, which makes the next public call build a new
            // channel in InitSyncManagerServiceClient.
            CleanUp();
        }
        

        #endregion

        #region IPP to consume

        public void SetupCompanyFile(FileSetupRequest setupRequest, QBDBSyncUserCredentials syncDBUserCredentials, OAuthCredentials oauthcredentials)
        {
            CheckDisposed();
            InitSyncManagerServiceClient();
            // The client subscribes before starting setup, so progress callbacks caused by the
            // setup call are not missed.
            SubScribeForEvents(setupRequest.FilePath);
            try
            {
                syncService.SetupCompanyFile(setupRequest, syncDBUserCredentials, oauthcredentials);
            }
            catch (FaultException<FileSetupSyncErrorException> fe)
            {
                // The service's typed fault detail is thrown here as a local exception, so callers
                // catch FileSetupSyncErrorException directly.
                throw fe.Detail;
            }
            catch (CommunicationException ce)
            {
                throw new SyncManagerCommunicattionInterrupedException(
                    string.Format(SyncManagerClientLibDefs.RemoteFunctionCallFailed, "SetupCompanyFileEx"), ce);
            }
        }

        public FileSyncInfo GetFileInfo(string FilePath)
        {
            CheckDisposed();
            InitSyncManagerServiceClient();
            try
            {
                return syncService.GetFileInfo(FilePath);
            }
            catch (CommunicationException ce)
            {
                throw new SyncManagerCommunicattionInterrupedException(
                    string.Format(SyncManagerClientLibDefs.RemoteFunctionCallFailed, "GetFileInfo"), ce);
            }
        }

        public StartSyncRequestReturnCodes StartSyncForCompanyFile(string companyFilePath)
        {
            CheckDisposed();
            InitSyncManagerServiceClient();
            SubScribeForEvents(companyFilePath);
            try
            {
                return syncService.StartSyncForCompanyFile(companyFilePath);
            }
            catch (CommunicationException ce)
            {
              throw new SyncManagerCommunicattionInterrupedException(
                    string.Format(SyncManagerClientLibDefs.RemoteFunctionCallFailed, "StartSyncForCompany"), ce);
            }
        }

        public void ShowSyncPreferences()
        {
            CheckDisposed();
            InitSyncManagerServiceClient();
            try
            {
                syncService.ShowSyncPreferences();
            }
            catch (CommunicationException ce)
            {
                throw new SyncManagerCommunicattionInterrupedException(
                    string.Format(SyncManagerClientLibDefs.RemoteFunctionCallFailed, "StartSyncForCompany"), ce);
            }
        }

        public IPPUserInfo GetSyncUserInformation(string companyfilePath)
        {
            CheckDisposed();
            InitSyncManagerServiceClient();
            try
            {
                return syncService.GetSyncUserInformation(companyfilePath);
            }
            catch (CommunicationException ce)
            {
                throw new SyncManagerCommunicattionInterrupedException(
                    string.Format(SyncManagerClientLibDefs.RemoteFunctionCallFailed, "StartSyncForCompany"), ce);
            }
        }

        public void RegisterQBInstanceInformation(QBInstanceInfo instanceInfo)
        {
            CheckDisposed();
            InitSyncManagerServiceClient();
            try
            {
                syncService.RegisterQBInstanceInformation(instanceInfo);
            }
            catch (CommunicationException ce)
            {
                throw new SyncManagerCommunicattionInterrupedException(
                    string.Format(SyncManagerClientLibDefs.RemoteFunctionCallFailed, 
                    "RegisterQBInstanceInformation"), ce);
            }
        }

        public void UnregisterQBInstanceInformation(int qbInstanceProcessId)
        {
            CheckDisposed();
            InitSyncManagerServiceClient();
            try
            {
                syncService.UnregisterQBInstanceInformation(qbInstanceProcessId);
            }
            catch (CommunicationException ce)
            {
                throw new SyncManagerCommunicattionInterrupedException(
                    string.Format(SyncManagerClientLibDefs.RemoteFunctionCallFailed,
                    "UnregisterQBInstanceInformation"), ce);
            }
        }

        public void NotifyCompanyFileUpgraded(int qbInstanceProcessId, string pathToCompanyFile)
        {
            CheckDisposed();
            InitSyncManagerServiceClient();
            try
            {
                syncService.NotifyCompanyFileUpgraded(qbInstanceProcessId, pathToCompanyFile);
            }
            catch (CommunicationException ce)
            {
                throw new SyncManagerCommunicattionInterrupedException(
                    string.Format(SyncManagerClientLibDefs.RemoteFunctionCallFailed,
                    "NotifyCompanyFileUpgraded"), ce);
            }
        }

        

        private void SubScribeForEvents(string FilePath)
        {
            // Subscribes only if at least one of the three progress events has a handler;
            // SyncManagerShuttingDown does not count. A handler added later has no effect for that
            // file until the next setup or start-sync call for it.
            if ((null != SyncProgressEvent && SyncProgressEvent.GetInvocationList().Length > 0)
                || (null != SetupCompletedEvent && SetupCompletedEvent.GetInvocationList().Length > 0)
                || (null != SyncCompletedEvent && SyncCompletedEvent.GetInvocationList().Length > 0))
            {
                syncService.SubscribeForSyncEvents(FilePath);
                lock (fileSubscriptionList)
                {
                    // The service subscribe call repeats on every request, but the list keeps one
                    // entry per path, so cleanup unsubscribes each path once.
                    if (!fileSubscriptionList.Contains(FilePath))
                    {
                        fileSubscriptionList.Add(FilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Only the caller that wins the exchange handles the channel; a second concurrent call
        /// sees null and returns.
        /// </summary>
        private void CleanUp()
        {
            ISyncManagerService service = Interlocked.Exchange(ref syncService, null);
            if (null == service)
                return;

            // A faulted channel cannot carry more calls, so it is aborted. The subscription list
            // is kept so the next InitSyncManagerServiceClient can replay it.
            if (((IClientChannel) service).State == CommunicationState.Faulted)
            {
                ((IClientChannel) service).Abort();
                ((IDisposable) service).Dispose();
                return;
            }

            try
            {
                // On a healthy channel, each file path and the manager events are unsubscribed,
                // and the list is cleared, so nothing is replayed later.
                lock (fileSubscriptionList)
                {
                    foreach (string filePath in fileSubscriptionList)
                    {
                        service.UnSubscribeForSyncEvents(filePath);
                    }
                    fileSubscriptionList.Clear();
                    service.UnSubscribeForSyncManagerEvents();
                }
                ((IClientChannel)service).Close();
                ((IDisposable)service).Dispose();
            }
            catch (CommunicationException)
            {
                ((IClientChannel)service).Abort();
            }
            catch (TimeoutException)
            {
                ((IClientChannel)service).Abort();
            }
        }
        #endregion

        #region Dispose pattern

        /// <summary>
        /// Disposes this object and releases all the resources it uses.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            // Clean up the pipe connections
            CleanUp();
            // The channel was already handled by CleanUp. Aborting the factory releases whatever
            // resources it still holds.
            if (null != channelFactory)
            {
                // its channel is closed already
                channelFactory.Abort();
            }

            // After this, methods that call CheckDisposed throw ObjectDisposedException.
            disposed = true;
        }

        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
        #endregion

        #region Syncmanager event broadcasting
        /// <summary>
        /// Every update raises SyncProgressEvent. Only updates at exactly 100 percent go on to the
        /// completion events, chosen by phase. For example, phase Setup at 100 raises
        /// SyncProgressEvent and then SetupCompletedEvent, while phase Sync at 99 raises only
        /// SyncProgressEvent.
        /// </summary>
        private void OnUpdateReceived(SyncProgressEventArgs progressInfo)
        {
            // Fire off progress events...
            if (null != SyncProgressEvent)
            {
                SyncProgressEvent(this, progressInfo);
            }

            if (progressInfo.percentProgress != 100)
               return;

            // Fire off setup completed events if the progress was 100%
            if (null != SetupCompletedEvent && (progressInfo.phase == Phase.Setup) 
                && progressInfo.percentProgress == 100)
            {
                SetupCompletedEvent(this, progressInfo);
            }

            // Fire off sync completed events if the progress is sync and reached 100%
            if (null != SyncCompletedEvent && (progressInfo.phase == Phase.Sync) &&  (progressInfo.percentProgress == 100))
            {
                SyncCompletedEvent(this, progressInfo);
            } 
        }

        private void OnSyncManagerShuttingDown(SyncManagerShutDownReason reason)
        {
            // If no channel is held, the method returns without raising SyncManagerShuttingDown.
            ISyncManagerService service = Interlocked.Exchange(ref syncService, null);
            // if syncService is null, means there are no outstanding event subscriptions
            if (null == service)
                return;
            // abort our outstanding syncService connection
            ((IClientChannel)service).Abort();
            ((IDisposable)service).Dispose();

            lock (fileSubscriptionList)
            {
                // clear event subscription list
                fileSubscriptionList.Clear();
            }

            //fire off the SyncManagerShuttingDown event
            //to notify upper layer that SyncManager will shut down
            if (null != SyncManagerShuttingDown)
            {
                SyncManagerShuttingDown(this, new SyncManagerShutDownEventArgs{shutDownReason = reason});
            }
        }

        #endregion

        #region Syncmanager install state helpers

        static string GetSyncManagerExePathFromRegistry()
        {
            string syncManagerPath = string.Empty; 

            // Any missing key or missing Path value throws SyncManagerFailedToStartException
            // instead of returning a path.
            using (RegistryKey syncKey = Registry.LocalMachine.OpenSubKey(REGISTRYKEY_FOR_SYNCMANAGER_EXE))
            {
                if (null != syncKey)
                {
                    Object syncManagerPathValue = syncKey.GetValue("Path");
                    if (null == syncManagerPathValue)
                    {
                        throw new SyncManagerFailedToStartException(
                            SyncManagerClientLibDefs.SyncManagerPathNotFoundInRegistry);
                    }
                    
                    syncManagerPath = syncManagerPathValue.ToString();
                }
                else
                {
                    throw new SyncManagerFailedToStartException(
                        SyncManagerClientLibDefs.SyncManagerPathNotFoundInRegistry);
                }
            }

            return syncManagerPath;
        }

        /// <summary>
        /// A quick check first; only when the ready mutex is absent is the executable started and
        /// the mutex polled. Returns false when the budget runs out, which
        /// InitSyncManagerServiceClient turns into an exception.
        /// </summary>
        public static bool EnsureSyncManagerRunning()
        {
            try
            {
                Mutex.OpenExisting(SYNCMANAGER_READY_MUTEX).Close();
                return true;
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // try to start the syncmanager ...
            }

            Process syncManagerProcess = Process.Start(GetSyncManagerExePathFromRegistry());
            // Close releases only this handle to the started process; the process keeps running.
            syncManagerProcess.Close();

            for (int iteration = 0; iteration < WAIT_TIMEOUT_FOR_SYNCMANAGER; )
            {
                try
                {
                    Mutex.OpenExisting(SYNCMANAGER_READY_MUTEX).Close(); 
                    return true;
                }
                catch (WaitHandleCannotBeOpenedException)
                {
                    iteration += WAIT_STEP;
                    Thread.Sleep(WAIT_STEP);
                }
            }

            return false;
        }

        /// <summary>
        /// This method and EnableDisableCompanyFile skip CheckDisposed and do not wrap
        /// CommunicationException, so channel errors reach the caller unchanged.
        /// </summary>
        public bool ClearSyncSettings(string pathToCompanyFile, string displayName)
        {
            InitSyncManagerServiceClient();

            return syncService.ClearSyncSettings(pathToCompanyFile, displayName);
        }

        public bool EnableDisableCompanyFile(string pathToCompanyFile, bool enable)
        {
            InitSyncManagerServiceClient();

            return syncService.EnableDisableCompanyFile(pathToCompanyFile, enable);
        }

        /// <summary>
        /// Set SyncManager's Schedule to manual to disable 4 syncs a day from being fired once overnight . Needed for QBPOS
        /// </summary>
        public bool SetScheduleStateToManual(bool setToManual)
        {
            //DO NOT CALL EnsureSyncManagerIsRunning(), this method is supposed to be called when  SyncManager is not running
            //This has to happen at install time, at which moment SyncManager is shut down.
            return syncService.SetScheduleStateToManual(setToManual);
        }

        //DO NOT CALL EnsureSyncManagerIsRunning() , if sync mananger is not running it is supposed to failed for this method call
        public bool SetSchedulerFrequency(int seconds)
        {
            // Uses whatever channel is current, without starting the process or creating a
            // channel.
            return syncService.SetSchedulerFrequency(seconds);
        }
        #endregion
    }
}
