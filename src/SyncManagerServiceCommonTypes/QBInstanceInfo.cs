/*
 * Defines two serializable data holders. QBInstanceInfo describes a running instance by process
 * id, major version, stratum and writeback status, and its proxy endpoint and open company file
 * path are filled in later through setters. IPPUserInfo carries one user's identity fields exactly
 * as given. Both types expose read-only properties and format every field in ToString.
 */
using System.Runtime.Serialization;

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    [DataContract]
    public class QBInstanceInfo
    {

        [DataMember]
        public int ProcessId { get; private set; }

        [DataMember]
        public short MajorVersion { get; private set; }

        [DataMember]
        public string Stratum { get; private set; }

        [DataMember]
        public QBStatusForWriteback StatusForWriteback { get; private set; }

        [DataMember]
        public string SMProxyEndPoint { get; private set; }

        [DataMember]
        public string PathToCompanyFileOpen { get; private set; }

        /// <summary>
        /// This shorter form records the writeback status as NotRunning.
        /// </summary>
        public QBInstanceInfo(int processId, short majorVersion, string stratum)
            :this(processId, majorVersion, stratum, QBStatusForWriteback.NotRunning)
        {
        }

        /// <summary>
        /// This constructor sets the SMProxyEndPoint property to null pending a call to SetProxyEndPoint
        /// </summary>
        public QBInstanceInfo(int processId, short majorVersion, string stratum, QBStatusForWriteback statusForWriteback)
        {
            // PathToCompanyFileOpen, like the endpoint, stays null until SetPathToCompanyFileOpen
            // is called.
            this.ProcessId = processId;
            this.MajorVersion = majorVersion;
            this.Stratum = stratum;
            this.StatusForWriteback = statusForWriteback;
        }

        /// <summary>
        /// Stores the address as given, with no validation, and can be called again to replace it.
        /// </summary>
        public void SetProxyEndPoint(string address)
        {
            this.SMProxyEndPoint = address;
        }

        public void SetPathToCompanyFileOpen(string pathToCompanyFileOpen)
        {
            PathToCompanyFileOpen = pathToCompanyFileOpen;
        }

        /// <summary>
        /// A null endpoint or path prints as empty text after its label.
        /// </summary>
        public override string ToString()
        {
            const string format = "ProcessId:{0} MajorVersion:{1} Stratum:{2} " +
                                    "StatusForWriteback:{3} SMProxyEndPoint:{4} PathToCompanyFileOpen:{5}";

            return string.Format(format, ProcessId, MajorVersion, Stratum, StatusForWriteback, SMProxyEndPoint, PathToCompanyFileOpen);
        }

    }

    [DataContract]
    public class IPPUserInfo
    {
        [DataMember]
        public string AuthId { get; private set; }

        [DataMember]
        public bool IsVerified { get; private set; }

        [DataMember]
        public string ScreenName { get; private set; }

        [DataMember]
        public string EmailId { get; private set; }

        [DataMember]
        public string LoginId { get; private set; }

        [DataMember]
        public string LastName { get; private set; }

        [DataMember]
        public string FirstName { get; private set; }

        [DataMember]
        public string ExternalAuth { get; private set; }

        /// <summary>
        /// The parameter names equal the property names, so the this qualifier is what makes each
        /// line assign the property rather than the parameter; values are stored without checks.
        /// </summary>
        public IPPUserInfo(string AuthId, bool IsVerified, string ScreenName, string EmailId,
            string LoginId, string LastName, string FirstName, string ExternalAuth)
        {
            this.AuthId = AuthId;
            this.IsVerified = IsVerified;
            this.ScreenName = ScreenName;
            this.EmailId = EmailId;
            this.LoginId = LoginId;
            this.LastName = LastName;
            this.FirstName = FirstName;
            this.ExternalAuth = ExternalAuth;
        }

        public override string ToString()
        {
            // Lists the fields in a different order from the constructor, starting with LoginId.
            const string format = "LoginId={0} EmailId={1} FirstName={2} LastName={3} IsVerified={4} AuthId={5} ExternalAuth={6} ScreenName={7}";

            return string.Format(format, LoginId, EmailId, FirstName, LastName, IsVerified, AuthId, ExternalAuth, ScreenName);
        }
    }
}
