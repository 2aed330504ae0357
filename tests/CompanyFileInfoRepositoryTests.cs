/*
 * Checks the company file registration repository against its CFRegInfo.xml file. Each test starts
 * with no file, writes through a repository from QBBridgeSharedFactory, then calls the factory
 * again to read back. Lookups and removals use other letter cases than the stored paths, which
 * shows that paths match ignoring case.
 */
using System;
using System.IO;
using Intuit.IntuitSyncManager.QBBridge;
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using Xunit;

namespace Intuit.IntuitSyncManager.Tests
{
    /// <summary>
    /// All tests in this collection share the fixture's temporary data folder. xUnit runs the tests
    /// of one collection one at a time, which matters because the fixture works through a
    /// process-wide environment variable.
    /// </summary>
    [Collection("LocalAppData")]
    public class CompanyFileInfoRepositoryTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the constructor and Dispose run around
        /// every test and each test starts and ends without this file.
        /// </summary>
        private string repositoryFile;

        public CompanyFileInfoRepositoryTests(LocalAppDataFixture localAppData)
        {
            this.repositoryFile = Path.Combine(localAppData.SyncManagerFolder, "CFRegInfo.xml");
            File.Delete(this.repositoryFile);
        }

        public void Dispose()
        {
            File.Delete(this.repositoryFile);
        }

        private static CompanyFileRegistrationInfo Registration(string pathToCompanyFile)
        {
            // Only the path varies. The installation folder ends in a backslash and is in mixed
            // case; the first test expects it back upper-cased and without the backslash, and
            // expects the seventh argument back as MajorVersion 33.
            return new CompanyFileRegistrationInfo(pathToCompanyFile, @"C:\Program Files\Intuit\QuickBooks 2023\", "Enterprise", "Accountant", 34, 2, 33, 5);
        }

        [Fact]
        public void AddedFilesAreReadBackFromCFRegInfoXml()
        {
            ICompanyFileInfoRepository repository = QBBridgeSharedFactory.GetCompanyFileInfoRepository();
            repository.AddCompanyFileInfo(Registration(@"C:\Data\First.qbw"));
            repository.AddCompanyFileInfo(Registration(@"C:\Data\Second.qbw"));

            Assert.True(File.Exists(this.repositoryFile));
            ICompanyFileInfoRepository reloaded = QBBridgeSharedFactory.GetCompanyFileInfoRepository();
            // The lookup is in lower case, yet the path comes back as it was stored.
            CompanyFileRegistrationInfo first = reloaded.GetInfoForCompanyFileByPath(@"c:\data\first.qbw");
            Assert.Equal(@"C:\Data\First.qbw", first.PathToCompanyFile);
            Assert.Equal(@"C:\PROGRAM FILES\INTUIT\QUICKBOOKS 2023", first.QBInstallationFolder);
            Assert.Equal(33, first.MajorVersion);
            // This holds despite the upper-cased installation folder, because registrations
            // compare paths ignoring case.
            Assert.True(first == Registration(@"C:\Data\First.qbw"));
            Assert.NotNull(reloaded.GetInfoForCompanyFileByPath(@"C:\Data\Second.qbw"));
        }

        [Fact]
        public void ChangedRegistrationReplacesTheOldAndIsPersisted()
        {
            ICompanyFileInfoRepository repository = QBBridgeSharedFactory.GetCompanyFileInfoRepository();
            repository.AddCompanyFileInfo(Registration(@"C:\Data\First.qbw"));
            // This names the same file in upper case, so the add must replace the earlier entry,
            // taking both the new flag and the new spelling.
            CompanyFileRegistrationInfo changed = Registration(@"C:\DATA\FIRST.QBW");
            changed.ProxyFeaturesImplemented = ProxyFeatures.ChunkedPayloadTransfer;
            repository.AddCompanyFileInfo(changed);

            CompanyFileRegistrationInfo reloaded = QBBridgeSharedFactory.GetCompanyFileInfoRepository().GetInfoForCompanyFileByPath(@"C:\Data\First.qbw");
            Assert.Equal(ProxyFeatures.ChunkedPayloadTransfer, reloaded.ProxyFeaturesImplemented);
            Assert.Equal(@"C:\DATA\FIRST.QBW", reloaded.PathToCompanyFile);
        }

        [Fact]
        public void RemovedFileIsGoneAfterReload()
        {
            ICompanyFileInfoRepository repository = QBBridgeSharedFactory.GetCompanyFileInfoRepository();
            repository.AddCompanyFileInfo(Registration(@"C:\Data\First.qbw"));
            repository.AddCompanyFileInfo(Registration(@"C:\Data\Second.qbw"));
            repository.RemoveCompanyFileInfo(@"c:\data\first.qbw");

            ICompanyFileInfoRepository reloaded = QBBridgeSharedFactory.GetCompanyFileInfoRepository();
            Assert.Null(reloaded.GetInfoForCompanyFileByPath(@"C:\Data\First.qbw"));
            Assert.NotNull(reloaded.GetInfoForCompanyFileByPath(@"C:\Data\Second.qbw"));
        }

        [Fact]
        public void FileThatCouldNotBeReadKeepsItsRegistrations()
        {
            QBBridgeSharedFactory.GetCompanyFileInfoRepository().AddCompanyFileInfo(Registration(@"C:\Data\First.qbw"));

            ICompanyFileInfoRepository repository = QBBridgeSharedFactory.GetCompanyFileInfoRepository();
            // FileShare.None blocks other opens of the file, so the repository's access while
            // adding Second can fail. Afterwards First must survive the next save; Second is not
            // checked.
            using (File.Open(this.repositoryFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                repository.AddCompanyFileInfo(Registration(@"C:\Data\Second.qbw"));
            }
            repository.AddCompanyFileInfo(Registration(@"C:\Data\Third.qbw"));

            ICompanyFileInfoRepository reloaded = QBBridgeSharedFactory.GetCompanyFileInfoRepository();
            Assert.NotNull(reloaded.GetInfoForCompanyFileByPath(@"C:\Data\First.qbw"));
            Assert.NotNull(reloaded.GetInfoForCompanyFileByPath(@"C:\Data\Third.qbw"));
        }

        [Fact]
        public void NullRegistrationAndEmptyPathAreIgnored()
        {
            ICompanyFileInfoRepository repository = QBBridgeSharedFactory.GetCompanyFileInfoRepository();
            repository.AddCompanyFileInfo(Registration(@"C:\Data\First.qbw"));
            // Neither call may throw, since an exception fails the test, and neither may disturb
            // First.
            repository.AddCompanyFileInfo(null);
            repository.RemoveCompanyFileInfo(string.Empty);

            Assert.NotNull(QBBridgeSharedFactory.GetCompanyFileInfoRepository().GetInfoForCompanyFileByPath(@"C:\Data\First.qbw"));
        }

        [Fact]
        public void EntryLackingARequiredElementIsSkipped()
        {
            // The constructor only deletes the file, so its folder must exist before the file is
            // written by hand.
            Directory.CreateDirectory(Path.GetDirectoryName(this.repositoryFile));
            string complete = "<PathToCompanyFile>C:\\Data\\Good.qbw</PathToCompanyFile><PathToQBInstallation>C:\\QB</PathToQBInstallation>" +
                "<Stratum>Pro</Stratum><Flavor>Pro</Flavor><DataFileVersion>34</DataFileVersion><FlavorID>1</FlavorID>" +
                "<MajorVersion>33</MajorVersion><ReleaseNumber>5</ReleaseNumber>";
            // The Bad entry differs from the Good one only by its name and the dropped Stratum
            // element. It comes first, so skipping it must not stop the reading of Good.
            string withoutStratum = complete.Replace("Good", "Bad").Replace("<Stratum>Pro</Stratum>", string.Empty);
            File.WriteAllText(this.repositoryFile, string.Format("<CFRegDB><CFRegInfo>{0}</CFRegInfo><CFRegInfo>{1}</CFRegInfo></CFRegDB>", withoutStratum, complete));

            ICompanyFileInfoRepository repository = QBBridgeSharedFactory.GetCompanyFileInfoRepository();
            Assert.Null(repository.GetInfoForCompanyFileByPath(@"C:\Data\Bad.qbw"));
            CompanyFileRegistrationInfo good = repository.GetInfoForCompanyFileByPath(@"C:\Data\Good.qbw");
            // The file has no proxy features element, so the feature value falls back to
            // NotSpecified; ReleaseNumber 5 shows that the numbers were parsed.
            Assert.Equal(ProxyFeatures.NotSpecified, good.ProxyFeaturesImplemented);
            Assert.Equal(5, good.ReleaseNumber);
        }
    }
}
