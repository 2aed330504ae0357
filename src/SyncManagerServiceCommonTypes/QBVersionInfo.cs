/*
 * Holds four integer version parts as a data contract. Only the major version is checked, and the
 * private setters fix all four at construction.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    [DataContract]
    public class QBVersionInfo
    {
        public QBVersionInfo(int qbMajorVersion, int qbMinorVersion, int qbReleaseLevel, int qbReleseNumber)
        {
            // Zero is the only rejected major version. Negative values, and any minor, level or
            // release value, pass unchecked.
            if (qbMajorVersion == 0)
            {
                throw new InvalidDataException(String.Format(SyncManagerClientLibDefs.InvalidIntValue, qbMajorVersion, "QBMajorVersion"));
            }

            this.QBMajorVersion = qbMajorVersion;
            this.QBMinorVersion = qbMinorVersion;
            this.QBReleaseLevel = qbReleaseLevel;
            this.QBReleaseNumber = qbReleseNumber;
        }

        [DataMember]
        public int QBMajorVersion { get; private set; }
        [DataMember]
        public int QBMinorVersion { get; private set; }
        [DataMember]
        public int QBReleaseLevel { get; private set; }
        [DataMember]
        public int QBReleaseNumber { get; private set; }
    }
}
