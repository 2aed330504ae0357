/*
 * Describes one company file registration as a serializable value: its path, installation folder,
 * stratum, flavor, four version numbers and a proxy feature flag set. The constructor checks and
 * normalizes the inputs. The equality members compare all nine fields, using case-insensitive
 * ordinal comparison for the four strings and exact comparison for the numbers, so registrations
 * built from folders that differ only in case or a trailing backslash count as the same.
 * GetHashCode builds a case-folded text key from the same fields so that it agrees with that
 * equality.
 */
using System.Runtime.Serialization;
using System;
using System.Text;

namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    /// <summary>
    /// The data contract serializer fills the private setters directly and does not run the
    /// constructor, so a deserialized instance skips the empty-string checks and the backslash
    /// trimming below.
    /// </summary>
    [DataContract]
    public class CompanyFileRegistrationInfo
    {

        [DataMember(Name = "PathToCompanyFile")]
        public string PathToCompanyFile { get; private set; }

        [DataMember(Name = "QBInstallationFolder")]
        public string QBInstallationFolder { get; private set; }

        [DataMember(Name = "Stratum")]
        public string Stratum { get; private set; }

        [DataMember(Name = "Flavor")]
        public string Flavor { get; private set; }

        [DataMember(Name = "DataFileVersion")]
        public short DataFileVersion { get; private set; }

        [DataMember(Name = "FlavorID")]
        public short FlavorID { get; private set; }

        [DataMember(Name = "MajorVersion")]
        public short MajorVersion { get; private set; }

        [DataMember(Name = "ReleaseNumber")]
        public short ReleaseNumber { get; private set; }

        /// <summary>
        /// Unlike the other members this one has a public setter and can change after construction.
        /// Because it takes part in equality and the hash, changing it on an instance already
        /// stored as a dictionary key changes how that key is found.
        /// </summary>
        [DataMember(Name = "ProxyFeaturesImplemented")]
        public int ProxyFeaturesImplemented { get; set; }

        public CompanyFileRegistrationInfo(string pathToCompanyFile,
                                                string qbInstallationFolder,
                                                string stratum,
                                                string flavor,
                                                short dataFileVersion,
                                                short flavorId,
                                                short majorVersion,
                                                short releaseNumber)
        {

            // Each string argument is rejected when it is null or empty, and both cases throw
            // ArgumentNullException carrying the parameter name.
            if (string.IsNullOrEmpty(pathToCompanyFile))
                throw new ArgumentNullException("pathToCompanyFile");

            if (string.IsNullOrEmpty(qbInstallationFolder))
                throw new ArgumentNullException("qbInstallationFolder");

            if (string.IsNullOrEmpty(stratum))
                throw new ArgumentNullException("stratum");

            if (string.IsNullOrEmpty(flavor))
                throw new ArgumentNullException("flavor");

            this.PathToCompanyFile = pathToCompanyFile;
            // Trailing backslashes are stripped so folder paths compare equal with or without
            // them; a folder ending in two backslashes keeps none, while interior backslashes
            // stay.
            this.QBInstallationFolder = qbInstallationFolder.TrimEnd(new char[] { '\\' });
            this.Stratum = stratum;
            this.Flavor = flavor;
            this.DataFileVersion = dataFileVersion;
            this.FlavorID = flavorId;
            this.MajorVersion = majorVersion;
            this.ReleaseNumber = releaseNumber;
            // New instances start at 0 from ProxyFeatures.NotSpecified; a caller sets the property
            // afterwards, for example to ChunkedPayloadTransfer (1).
            this.ProxyFeaturesImplemented = ProxyFeatures.NotSpecified;
        }

        public override bool Equals(object obj)
        {
            // Delegates to the overloaded == operator after a type test, so a null argument or an
            // object of another type yields false.
            if (obj is CompanyFileRegistrationInfo && (CompanyFileRegistrationInfo)obj == this)
                return true;
            else
                return false;
        }

        public override int GetHashCode()
        {
            // Builds one labelled key from all nine fields and upper-cases the strings, so values
            // that differ only in case hash alike, matching the case-insensitive comparison in ==.
            // For example, the paths "books.qbw" and "BOOKS.QBW" produce the same key.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("CFPath:{0};", this.PathToCompanyFile.ToUpperInvariant());
            sb.AppendFormat("QBPath:{0};", this.QBInstallationFolder.ToUpperInvariant());
            sb.AppendFormat("Stratum:{0};", this.Stratum.ToUpperInvariant());
            sb.AppendFormat("Flavor:{0};", this.Flavor.ToUpperInvariant());
            sb.AppendFormat("DataFileVersion:{0};", this.DataFileVersion);
            sb.AppendFormat("FlavorID:{0};", this.FlavorID);
            sb.AppendFormat("MajorVersion:{0};", this.MajorVersion);
            sb.AppendFormat("ReleaseNumber:{0};", this.ReleaseNumber);
            sb.AppendFormat("ProxyFeaturesImplemented:{0};", this.ProxyFeaturesImplemented);

            // The result is the string hash of that key, so it depends only on field values and
            // not on object identity.
            return sb.ToString().GetHashCode();
        }

        public static bool operator ==(CompanyFileRegistrationInfo cfRegInfo1, CompanyFileRegistrationInfo cfRegInfo2)
        {
            bool areEqual = false;

            // Casting to Object makes these null tests compare references instead of calling this
            // operator again, which would recurse without end.
            if ((Object)cfRegInfo1 != null && (Object)cfRegInfo2 != null)
            {
                areEqual = cfRegInfo1.DataFileVersion == cfRegInfo2.DataFileVersion
                                && cfRegInfo1.FlavorID == cfRegInfo2.FlavorID
                                && cfRegInfo1.MajorVersion == cfRegInfo2.MajorVersion
                                && cfRegInfo1.ReleaseNumber == cfRegInfo2.ReleaseNumber
                                && cfRegInfo1.ProxyFeaturesImplemented == cfRegInfo2.ProxyFeaturesImplemented
                                && string.Compare(cfRegInfo1.PathToCompanyFile, cfRegInfo2.PathToCompanyFile, StringComparison.OrdinalIgnoreCase) == 0
                                && string.Compare(cfRegInfo1.QBInstallationFolder, cfRegInfo2.QBInstallationFolder, StringComparison.OrdinalIgnoreCase) == 0
                                && string.Compare(cfRegInfo1.Stratum, cfRegInfo2.Stratum, StringComparison.OrdinalIgnoreCase) == 0
                                && string.Compare(cfRegInfo1.Flavor, cfRegInfo2.Flavor, StringComparison.OrdinalIgnoreCase) == 0;
            }
            else if ((Object)cfRegInfo1 == null && (Object)cfRegInfo2 == null)
                areEqual = true;

            // Two nulls are equal, and a null compared with a non-null instance leaves the result
            // false.
            return areEqual;
        }

        public static bool operator !=(CompanyFileRegistrationInfo cfRegInfo1, CompanyFileRegistrationInfo cfRegInfo2)
        {
            bool areNotEqual = true;

            // This is the exact negation of ==, with the same null rules and the same field list,
            // so a field added to one operator has to be added to the other.
            if ((Object)cfRegInfo1 == null && (Object)cfRegInfo2 == null)
                areNotEqual = false;
            else if ((Object)cfRegInfo1 != null && (Object)cfRegInfo2 != null)
                areNotEqual = (cfRegInfo1.DataFileVersion != cfRegInfo2.DataFileVersion
                                || cfRegInfo1.FlavorID != cfRegInfo2.FlavorID
                                || cfRegInfo1.MajorVersion != cfRegInfo2.MajorVersion
                                || cfRegInfo1.ReleaseNumber != cfRegInfo2.ReleaseNumber
                                || cfRegInfo1.ProxyFeaturesImplemented != cfRegInfo2.ProxyFeaturesImplemented
                                || string.Compare(cfRegInfo1.PathToCompanyFile, cfRegInfo2.PathToCompanyFile, StringComparison.OrdinalIgnoreCase) != 0
                                || string.Compare(cfRegInfo1.QBInstallationFolder, cfRegInfo2.QBInstallationFolder, StringComparison.OrdinalIgnoreCase) != 0
                                || string.Compare(cfRegInfo1.Stratum, cfRegInfo2.Stratum, StringComparison.OrdinalIgnoreCase) != 0
                                || string.Compare(cfRegInfo1.Flavor, cfRegInfo2.Flavor, StringComparison.OrdinalIgnoreCase) != 0);
            return areNotEqual;
        }

        public override string ToString()
        {
            const string format = "PathToCompanyFile:{0} QBInstallationFolder:{1} Stratum:{2} " +
                                    "Flavor:{3} DataFileVersion:{4} FlavorID:{5} MajorVersion:{6} " +
                                    "ReleaseNumber:{7} ProxyFeaturesImplemented:{8}";

            // Lists every field with its label, as stored, without the case folding used by
            // GetHashCode.
            return string.Format(format, PathToCompanyFile, QBInstallationFolder, Stratum,
                                       Flavor, DataFileVersion, FlavorID, MajorVersion, ReleaseNumber, ProxyFeaturesImplemented);
        }

    }
}
