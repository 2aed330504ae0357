using System;

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    /// <summary>
    /// Running can be combined with the blocked flags, e.g. Running | BlockedModalDialog = 0x03.
    /// NotRunning is 0, so test for it by equality; HasFlag(NotRunning) is true for every value.
    /// </summary>
    [Flags]
    public enum QBStatusForWriteback
    {
        NotRunning = 0x00,
        Running = 0x01,
        BlockedModalDialog = 0x02,
        BlockedMultiInstance = 0x04,
        BlockedDifferentCompanyFileOpen = 0x08
    }

    public enum ScheduleState
    {
        /// <summary>
        /// Active is 0, so an unset ScheduleState defaults to Active, not to the invalid value.
        /// </summary>
        InvalidScheduleState = -1,
        Active,
        Inactive
    }

    public enum FileSetupSyncErrorCode
    {
        /// <summary>
        /// Success is 0, so an unset error code reads as Success.
        /// </summary>
        UnknownError = -1,
        Success,
        InvalidParameterValue,              // Service did not process the call successfully because any of the input parameters are null
        FileAlreadyExistsWithSyncManager,   // The file has an entry in the Sync Manager's database
        SyncManagerUpgradeInProcess,        // The sync manager is being upgraded, the caller should try again after some time
        FileSyncing,
        FileNotFound                        // Service did not process the call successfully because the file specified wasn't found on disk
    }

    public enum FileSetupStatus
    {
        InvalidFileSetupStatus = 0,
        SetupNotinProgress,
        SetupinProgress,
    }

    public enum Phase
    {
        Setup = 0,
        Sync
    }

    public enum PhaseStatus
    {
        Start = 0,
        InProgress,
        Complete,
        Failed,
        Throttled
    }

    public enum SyncExecutionStatus
    {
        InvalidSyncExecutionStatus = 0,
        SyncRunning,
        SyncNotRunning,
        SyncCanceled,
        SyncCompleted
    }

    public enum SyncType
    {
        /// <summary>
        /// Initial is 0, so an unset SyncType reads as Initial.
        /// </summary>
        InvalidSyncType = -1,
        Initial = 0,
        Incremental,
        ForceSync
    }

    public enum SyncMode
    {
        Normal = 0,
        Immediate
    }

    public enum StartSyncRequestReturnCodes
    {
        /// <summary>
        /// Invalid = 0 is what an unassigned value holds.
        /// </summary>
        Invalid = 0,
        SyncStartedSuccessfully = 1,
        FileNotActive = 2,
        FileDoesnotExist = 3,
        AnotherSyncRunning = 4,
        SameFileAlreadySyncing = 5,
        InternalProcessingError = 6,
        BusyRetryLater = 7,
    }

    public enum SyncManagerShutDownReason
    {
        InvalidSyncManagerShutDownReason = 0,
        Upgrade,
        UserAction
    }
}
