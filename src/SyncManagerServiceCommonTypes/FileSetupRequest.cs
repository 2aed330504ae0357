/*
 * Carries one company file setup request as a data contract: a realm ID, the file path, a display
 * name, version information and a string property bag. The constructor enforces the required
 * values, and the bag grows only through AddProperty.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    [DataContract]
    public class FileSetupRequest
    {
        [DataMember]
        public string CompanyRealmID { get; set; }

        [DataMember]
        public string FilePath { get; private set; }

        [DataMember]
        public string DisplayName { get; private set; }

        [DataMember]
        public QBVersionInfo QBVersionInfo { get; private set; }

        /// <summary>
        /// Serialized with the other members. Keys compare case-sensitively, and values may be
        /// null.
        /// </summary>
        [DataMember]
        private Dictionary<string, string> PropertyBag = new Dictionary<string, string>();

        public FileSetupRequest(string companyRealmID, string filePath, string displayName, QBVersionInfo qbVersionInfo)
        {
            // A null realm ID becomes an empty string here. The public setter can still assign any
            // value later.
            this.CompanyRealmID = String.IsNullOrEmpty(companyRealmID) ? String.Empty: companyRealmID;
            
            if (String.IsNullOrEmpty(filePath))
            {
                throw new InvalidDataException(String.Format(SyncManagerClientLibDefs.InvalidStringValue, "filePath"));
            }
            this.FilePath = filePath;

            if (String.IsNullOrEmpty(displayName))
            {
                throw new InvalidDataException(String.Format(SyncManagerClientLibDefs.InvalidStringValue, "displayName"));
            }
            this.DisplayName = displayName;

            if (null == qbVersionInfo)
            {
                throw new ArgumentNullException("qbVersionInfo");
            }
            this.QBVersionInfo = qbVersionInfo;
        }

        public void AddProperty(string key, string value)
        {
            if (String.IsNullOrEmpty(key))
            {
                throw new InvalidDataException(String.Format(SyncManagerClientLibDefs.InvalidStringValue, key));
            }

            // Duplicate keys are rejected rather than overwritten, so a property keeps the first
            // value added for it.
            if (true == this.PropertyBag.ContainsKey(key))
            {
                throw new ArgumentException(SyncManagerClientLibDefs.KeyAlreadyAdded, key);
            }

            this.PropertyBag.Add(key, value);
        }

        /// <summary>
        /// Returns false and sets value to null when the key is absent. A null or empty key throws
        /// instead of returning false.
        /// </summary>
        public bool TryGetPropertyValue(string key, out string value)
        {
            if (String.IsNullOrEmpty(key))
            {
                throw new InvalidDataException(String.Format(SyncManagerClientLibDefs.InvalidStringValue, key));
            }

            return this.PropertyBag.TryGetValue(key, out value);
        }
    }
}
