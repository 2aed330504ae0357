/*
 * Holds a user ID and password as a data contract. The constructor rejects null or empty values
 * with InvalidDataException, and private setters keep both fixed afterwards.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    [DataContract]
    public class QBDBSyncUserCredentials
    {
        public QBDBSyncUserCredentials(string SyncDBUserId, string SyncDBPassword)
        {
            if (String.IsNullOrEmpty(SyncDBUserId))
            {
                throw new InvalidDataException(String.Format(SyncManagerClientLibDefs.InvalidStringValue, "SyncDBUserId"));
            }

            if (String.IsNullOrEmpty(SyncDBPassword))
            {
                throw new InvalidDataException(String.Format(SyncManagerClientLibDefs.InvalidStringValue, "SyncDBPassword"));
            }

            this.SyncDBUserId = SyncDBUserId;
            this.SyncDBPassword = SyncDBPassword;
        }

        /// <summary>
        /// Both values are data members, so both are included whenever the object is serialized.
        /// </summary>
        [DataMember]
        public string SyncDBUserId { get; private set; }
        [DataMember]
        public string SyncDBPassword { get; private set; }
    }
}
