/*
 * Holds fixed message texts for the client library, some of them composite format strings to be
 * filled in with string.Format.
 */
using System.Linq;

namespace Intuit.IntuitSyncManager
{
    namespace SyncManagerServiceCommonTypes
    {
        /// <summary>
        /// Declared without an access modifier, so the class is internal and these messages are
        /// visible only within this assembly.
        /// </summary>
        class SyncManagerClientLibDefs
        {
            /// <summary>
            /// Below are strings used during debug
            /// </summary>
            public static readonly string SyncManagerPathNotFoundInRegistry = "Failed to start syncmanager - Unable to find syncmanager executable path from registry"; 
            public static readonly string TimeoutWaitingForSyncManager = "Failed to start syncmanager - Timed out waiting for syncmanager to start";
            public static readonly string InvalidStringValue = "{0} can not be null or empty";
            /// <summary>
            /// Here {0} is the rejected value and {1} the name it was given for, the reverse of the
            /// name-first order in the text above.
            /// </summary>
            public static readonly string InvalidIntValue = "{0} is not a valid value for {1}";
            public static readonly string RemoteFunctionCallFailed = "{0} failed because communication with syncmanager interruped, this could be a temporary error, please try again";
            public static readonly string SyncManagerNotinaStateToProcessRequest = "SyncManager is not in a state to process request successfully, please fix the problem, dispose this object and try again with new instance of SyncManagerServiceClient";
            public static readonly string KeyAlreadyAdded = "An element with the same key already exists";
        }
    }
}
