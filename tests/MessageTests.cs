/*
 * Checks the argument rules and equality of the shared message types. Nothing here touches disk,
 * so the class needs no fixture.
 */
using System;
using System.IO;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using Xunit;

namespace Intuit.IntuitSyncManager.Tests
{
    public class MessageTests
    {
        [Fact]
        public void FileSetupRequestRejectsMissingValues()
        {
            QBVersionInfo version = new QBVersionInfo(33, 0, 1, 5);

            // An empty path and a null company name give InvalidDataException, but a null version
            // gives ArgumentNullException.
            Assert.Throws<InvalidDataException>(() => new FileSetupRequest("realm", string.Empty, "Company", version));
            Assert.Throws<InvalidDataException>(() => new FileSetupRequest("realm", "company.qbw", null, version));
            Assert.Throws<ArgumentNullException>(() => new FileSetupRequest("realm", "company.qbw", "Company", null));
            // A null realm id is accepted and stored as an empty string.
            Assert.Equal(string.Empty, new FileSetupRequest(null, "company.qbw", "Company", version).CompanyRealmID);
        }

        [Fact]
        public void FileSetupRequestPropertyBagRefusesDuplicateKeys()
        {
            FileSetupRequest request = new FileSetupRequest("realm", "company.qbw", "Company", new QBVersionInfo(33, 0, 1, 5));
            request.AddProperty("Edition", "Accountant");

            string value;
            Assert.True(request.TryGetPropertyValue("Edition", out value));
            Assert.Equal("Accountant", value);
            Assert.False(request.TryGetPropertyValue("Region", out value));
            // A duplicate key throws ArgumentException and an empty key throws
            // InvalidDataException, while a missing key only makes TryGetPropertyValue return
            // false.
            Assert.Throws<ArgumentException>(() => request.AddProperty("Edition", "Pro"));
            Assert.Throws<InvalidDataException>(() => request.AddProperty(string.Empty, "Pro"));
        }

        [Fact]
        public void VersionAndCredentialsRejectInvalidValues()
        {
            // A major version of 0 is refused, as are an empty user id and a null password.
            Assert.Throws<InvalidDataException>(() => new QBVersionInfo(0, 1, 1, 1));
            Assert.Throws<InvalidDataException>(() => new QBDBSyncUserCredentials(string.Empty, "secret"));
            Assert.Throws<InvalidDataException>(() => new QBDBSyncUserCredentials("user", null));
        }

        [Fact]
        public void RegistrationInfoComparesPathsAndNamesIgnoringCaseAndEveryNumber()
        {
            CompanyFileRegistrationInfo info = new CompanyFileRegistrationInfo(@"C:\Data\A.qbw", @"C:\QB\", "Enterprise", "Accountant", 34, 2, 33, 5);
            // This differs from info only in letter case and in the installation folder's trailing
            // backslash, which the constructor drops.
            CompanyFileRegistrationInfo sameIgnoringCase = new CompanyFileRegistrationInfo(@"c:\data\a.QBW", @"c:\qb", "ENTERPRISE", "accountant", 34, 2, 33, 5);
            CompanyFileRegistrationInfo otherRelease = new CompanyFileRegistrationInfo(@"C:\Data\A.qbw", @"C:\QB", "Enterprise", "Accountant", 34, 2, 33, 6);
            CompanyFileRegistrationInfo otherFeatures = new CompanyFileRegistrationInfo(@"C:\Data\A.qbw", @"C:\QB", "Enterprise", "Accountant", 34, 2, 33, 5);
            otherFeatures.ProxyFeaturesImplemented = ProxyFeatures.ChunkedPayloadTransfer;

            Assert.Equal(@"C:\QB", info.QBInstallationFolder);
            Assert.True(info == sameIgnoringCase);
            Assert.False(info != sameIgnoringCase);
            Assert.Equal(info.GetHashCode(), sameIgnoringCase.GetHashCode());
            Assert.True(info != otherRelease);
            Assert.False(info == otherRelease);
            // Every number and the proxy features count toward equality. Comparing with null gives
            // inequality, not an exception.
            Assert.True(info != otherFeatures);
            Assert.True(info != null);
            // An empty stratum gives ArgumentNullException even though the value is not null.
            Assert.Throws<ArgumentNullException>(() => new CompanyFileRegistrationInfo(@"C:\Data\A.qbw", @"C:\QB", string.Empty, "Accountant", 34, 2, 33, 5));
        }
    }
}
