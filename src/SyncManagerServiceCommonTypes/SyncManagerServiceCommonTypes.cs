using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    /// <summary>
    /// Name and Namespace fix the wire contract, so both ends must use the same values whatever the
    /// C# class is called.
    /// </summary>
    [DataContract(Name = "OAuthCredentials", Namespace = "http://syncmanager.intuit.com/SyncManagerService")]
    public class OAuthCredentials
    {
        [DataMember(Name = "ConsumerKey")]
        public string ConsumerKey { get; set; }
        [DataMember(Name = "ConsumerKeySecret")]
        public string ConsumerKeySecret { get; set; }
        [DataMember(Name = "AccessKey")]
        public string AccessKey { get; set; }
        [DataMember(Name = "AccessKeySecret")]
        public string AccessKeySecret { get; set; }
    }

    /// <summary>
    /// Public fields, not properties, form this contract, and their names are the wire names.
    /// </summary>
    [DataContract(Name = "QBCredentials", Namespace = "http://syncmanager.intuit.com/SyncManagerService")]
    public class QBCredentials
    {
        [DataMember(Name = "CredentialProviderVersion")]
        public int CredentialProviderVersion;
        [DataMember(Name = "ExtraData")]
        public string ExtraData;
        /// <summary>
        /// Username and Password are stored and sent as the byte arrays given, and this type
        /// applies no encoding to them.
        /// </summary>
        [DataMember(Name = "Username")]
        public byte[] Username;
        [DataMember(Name = "Password")]
        public byte[] Password;
    }

    public class SyncProgressEventArgs : EventArgs
    {
        public string file { get; set; }
        public Phase phase { get; set; }
        public PhaseStatus phasestatus { get; set; }
        public int percentProgress { get; set; }
        public string progressMessage { get; set; }
        public string detailedDescription { get; set; }
        public string errorHelpLink { get; set; }
        public string DisplayMessageId { get; set; }
        public override string ToString()
        {
            // Leaves out errorHelpLink.
            string format = "CompanyFile={0}, Phase={1}, PhaseStatus={2}, PercentProgress={3}, ProgressMessage={4}, DetailedDescription={5},DisplayMessageId={6}";
            return string.Format(format, file, phase, phasestatus, percentProgress, progressMessage, detailedDescription,DisplayMessageId);
        }
    }

    public class SyncManagerShutDownEventArgs : EventArgs
    {
        public SyncManagerShutDownReason shutDownReason { get; set; }
    }

    /// <summary>
    /// This class holds the essential information for a sync file. 
    /// </summary>
    [DataContract]
    public class FileSyncInfo
    {
        /// <summary>
        /// A constant value that defines the sync_index value and sync_progress_index value 
        /// to indicate the file has never been synced.
        /// </summary>
        public static readonly int INVALID_SYNPROGRESS_INDEX = -1;

        /// <summary>
        /// A constant value that defines the ERRORID value indicating there is no error.
        /// </summary>
        public static readonly int NO_ERROR = 0;

        /// <summary>
        /// A constant value that defines the src value indicating there is no last successful sync time.
        /// </summary>
        public static readonly DateTime INVALID_DATETIME = DateTime.MinValue;

        /// <summary>
        /// Constructor for FileSyncInfo class
        /// </summary>
        public FileSyncInfo(string file, FileSetupStatus setupStatus)
        {
            // Members not set here keep their defaults. MobilinkGuid, ErrorMessage and
            // ErrorHelpLink stay null, and the three times are default(DateTime), which equals
            // INVALID_DATETIME (DateTime.MinValue).
            FilePath = file;
            SetupStatus = setupStatus;
            SyncState = ScheduleState.InvalidScheduleState;
            TypeOfSync = SyncType.InvalidSyncType;
            SyncStatus = SyncExecutionStatus.InvalidSyncExecutionStatus;
            SyncProgressIndex = FileSyncInfo.INVALID_SYNPROGRESS_INDEX;
            ErrorID = FileSyncInfo.NO_ERROR;
        }

        /// <summary>
        /// Constructor for FileSyncInfo class
        /// </summary>
		public FileSyncInfo(string file, FileSetupStatus setupStatus, SyncExecutionStatus syncStatus, string syncUser,
							ScheduleState syncState, SyncType typeOfSync,
							DateTime syncStartTime, DateTime syncEndTime, DateTime lastSuccessfullSyncTime,
							int syncProgressIndex, int errorID, string errorMessage, string errorHelpLink)
        {
            // Every value is stored as given, with no range or null checks.
            FilePath = file;
            SetupStatus = setupStatus;

            SyncStatus = syncStatus;
            // syncUser is stored as MobilinkGuid.
            MobilinkGuid = syncUser;

            SyncState = syncState;
            TypeOfSync = typeOfSync;

            SyncStartTime = syncStartTime;
            SyncEndTime = syncEndTime;
            LastSuccessfulSyncTime = lastSuccessfullSyncTime;

            SyncProgressIndex = syncProgressIndex;

            ErrorID = errorID;
            ErrorMessage = errorMessage;
            ErrorHelpLink = errorHelpLink;
        }

        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public string FilePath { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public FileSetupStatus SetupStatus { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public SyncExecutionStatus SyncStatus { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public string MobilinkGuid { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public ScheduleState SyncState { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public SyncType TypeOfSync { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public DateTime SyncStartTime { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public DateTime SyncEndTime { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public DateTime LastSuccessfulSyncTime { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public int SyncProgressIndex { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public int ErrorID { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Data member of FileSyncInfo class
        /// </summary>
        [DataMember]
        public string ErrorHelpLink { get; private set; }
    }

    /// <summary>
    /// Carries a FileSetupSyncErrorCode through serialization. The serialization constructor and
    /// GetObjectData must use the same key string.
    /// </summary>
    [Serializable]
    public class FileSetupSyncErrorException : Exception
    {
        /// <summary>
        /// Definition of error code
        /// </summary>
        public FileSetupSyncErrorCode errorCode
        {
            get;
            private set;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public FileSetupSyncErrorException()
            : base()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FileSetupSyncErrorException(string message, FileSetupSyncErrorCode error)
            : base(message)
        {
            // The default constructor leaves errorCode at the enum's zero value, and only this
            // constructor sets it.
            this.errorCode = error;
        }

        #region Support  .NET Framework Remoting
        /// <summary>
        /// The constructor of FileSetupSyncErrorException class
        /// </summary>
        protected FileSetupSyncErrorException(System.Runtime.Serialization.SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the value GetObjectData wrote. If the key does not match exactly, GetInt32
            // throws SerializationException.
            this.errorCode = (FileSetupSyncErrorCode)info.GetInt32("errorCode_SetupRequestFailedException");
        }

        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data goes first, so Message and any inner exception travel along with
            // errorCode.
            base.GetObjectData(info, context);
            if (info != null)
            {
                // The enum is stored as its underlying int and cast back on read, so renumbering
                // enum members changes what earlier serialized data means.
                info.AddValue("errorCode_SetupRequestFailedException", Convert.ToInt32(errorCode));
            }
        }
        #endregion
    }

    /// <summary>
    /// This exception is intended to be used internally. This is thrown if SM is unable to start
    /// </summary>
    [Serializable]
    public class SyncManagerFailedToStartException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SyncManagerFailedToStartException()
            : base()
        {
        }

        /// <summary>
        /// Constructor for SyncManagerFailedToStartException class
        /// </summary>
        public SyncManagerFailedToStartException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The constructor of SyncManagerFailedToStartException class
        /// </summary>
        protected SyncManagerFailedToStartException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region Support  .NET Framework Remoting
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // No extra state to store, so only the base fields are serialized.
            base.GetObjectData(info, context);
        }
        #endregion
    }

    /// <summary>
    /// This exception is intended to be handled by callers, 
    /// we may have to lower the sync frequency if connection to SM is being interrupted frequently 
    /// or alert the user if connection has been interrupted and asks him to restart the program
    /// </summary>
    [Serializable]
    public class SyncManagerCommunicattionInterrupedException : Exception
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SyncManagerCommunicattionInterrupedException()
            : base()
        {
        }

        /// <summary>
        /// Constructor for SyncManagerCommunicattionInterrupedException class
        /// </summary>
        public SyncManagerCommunicattionInterrupedException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor for SyncManagerCommunicattionInterrupedException class
        /// </summary>
        public SyncManagerCommunicattionInterrupedException(string message, CommunicationException ex)
            : base(message, ex)
        {
        }

        /// <summary>
        /// The constructor of SyncManagerCommunicattionInterrupedException class
        /// </summary>
        protected SyncManagerCommunicattionInterrupedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #region Support  .NET Framework Remoting
        /// <exception cref="ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="System.Security.SecurityException">The caller does not have the required permission.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // No extra state to store, so only the base fields, including any inner
            // CommunicationException, are serialized.
            base.GetObjectData(info, context);
        }
        #endregion
    }
}
