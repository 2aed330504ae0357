/*
 * Checks how the sync environment is chosen. EnvConfig.Current reads SyncEnvironments.xml from the
 * fixture's data folder, while EnvConfigParser works on XML strings directly. The built-in
 * Production is the fallback for a missing, malformed or removed choice and cannot be redefined,
 * and a selection survives redefinition and serialization.
 */
using System;
using System.IO;
using Intuit.IntuitSyncManager.SyncServicesConfig;
using Xunit;

namespace Intuit.IntuitSyncManager.Tests
{
    [Collection("LocalAppData")]
    public class SyncEnvironmentTests : IDisposable
    {
        /// <summary>
        /// A custom QA environment with all four base addresses; most tests reuse it and vary it
        /// through string replacements.
        /// </summary>
        const string QAEnvironmentXml =
            "<SyncEnvironment Name=\"QA\">" +
            "<IPPBase>https://ipp.qa.example</IPPBase><IDSBase>https://ids.qa.example</IDSBase>" +
            "<Mobilink>https://mobilink.qa.example</Mobilink><STTBase>https://stt.qa.example</STTBase>" +
            "</SyncEnvironment>";

        private LocalAppDataFixture localAppData;
        private string environmentsFile;

        public SyncEnvironmentTests(LocalAppDataFixture localAppData)
        {
            this.localAppData = localAppData;
            this.environmentsFile = Path.Combine(localAppData.DataHome, "SyncEnvironments.xml");
            // The file name is set before Reset, so the next read of Current, made after the test
            // writes the file, uses this file. Dispose undoes both in the same order.
            EnvConfig.FilenameInternal = this.environmentsFile;
            EnvConfig.Reset();
        }

        public void Dispose()
        {
            File.Delete(this.environmentsFile);
            EnvConfig.FilenameInternal = null;
            EnvConfig.Reset();
        }

        private static string EnvironmentsXml(string current, string environments)
        {
            return string.Format("<SyncEnvironmentConfig><Current>{0}</Current><SyncEnvironments>{1}</SyncEnvironments></SyncEnvironmentConfig>",
                current, environments);
        }

        [Fact]
        public void CustomEnvironmentNamedInCurrentGivesItsOwnUrls()
        {
            File.WriteAllText(this.environmentsFile, EnvironmentsXml("QA", QAEnvironmentXml));

            EnvConfig config = EnvConfig.Current;

            Assert.Equal("QA", config.ConfigurationName);
            Assert.False(config.IsProduction);
            Assert.Equal(new Uri("https://ipp.qa.example/App/Sync/GetOAuthTokensForUser"), config[SyncService.GetOAuthTokensForUser]);
            Assert.Equal(new Uri("https://ids.qa.example/administrative/authenticate"), config[SyncService.Authenticate]);
            Assert.Equal(new Uri("https://mobilink.qa.example/"), config[SyncService.MobilinkServerUrl]);
            Assert.Equal(new Uri("https://stt.qa.example/Supportability/MilestoneLoggerServlet"), config[SyncService.SupportabilityLogger]);
        }

        [Fact]
        public void NonProductionServiceUrlsAreLogged()
        {
            File.WriteAllText(this.environmentsFile, EnvironmentsXml("QA", QAEnvironmentXml));

            Assert.Equal("QA", EnvConfig.Current.ConfigurationName);

            string log = File.ReadAllText(Path.Combine(this.localAppData.SyncManagerFolder, "QBBridge.log"));
            // For a non-production environment, each service and its URL are expected in
            // QBBridge.log.
            Assert.Contains("Service:Authenticate Uri:https://ids.qa.example/administrative/authenticate", log);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<SyncEnvironmentConfig><Current>QA</Current>")]
        public void MissingOrMalformedFileGivesProduction(string contents)
        {
            // Null writes no file at all, while the other case is XML cut off before its closing
            // tags; both must give Production.
            if (contents != null)
            {
                File.WriteAllText(this.environmentsFile, contents);
            }

            EnvConfig config = EnvConfig.Current;

            Assert.Equal("Production", config.ConfigurationName);
            Assert.True(config.IsProduction);
            Assert.Equal(new Uri("https://appcenter.example/App/Sync/GetOAuthTokensForUser"), config[SyncService.GetOAuthTokensForUser]);
        }

        [Fact]
        public void BuiltInProductionIsNeverOverwritten()
        {
            // Only the Name attribute changes, to lower case, so the entry must be recognised as
            // Production ignoring case and left out, keeping the default IPP base.
            string productionXml = QAEnvironmentXml.Replace("QA\"", "production\"");
            EnvConfigParser parser = new EnvConfigParser(EnvironmentsXml("Production", productionXml));

            Assert.Single(parser.Environments);
            Assert.Equal(SyncEnvironment.IPPBaseDefault, parser.SelectedEnvironment.IPPBase);
            Assert.True(parser.SelectedEnvironment.IsProduction);
        }

        [Fact]
        public void SelectionIgnoresUnknownNamesAndFallsBackToProductionWhenItsEnvironmentIsRemoved()
        {
            EnvConfigParser parser = new EnvConfigParser(EnvironmentsXml("QA", QAEnvironmentXml));
            int changes = 0;
            parser.SelectedEnvironmentChanged += (sender, e) => changes++;

            parser.SetSelectedEnvironment("Staging");
            // An unknown name keeps the QA selection and, as the final count of 1 shows, raises no
            // event.
            Assert.Equal("QA", parser.SelectedEnvironmentName);

            // Removing the selected environment, found by a lower-case name, moves the selection
            // to the built-in Production and raises the one event.
            parser.Environments.Remove(parser.Environments.Find("qa"));
            Assert.Equal("Production", parser.SelectedEnvironmentName);
            Assert.True(parser.SelectedEnvironment.IsBuiltIn);
            Assert.Equal(1, changes);
        }

        [Fact]
        public void RedefinedSelectedEnvironmentStaysSelectedWithItsNewUrls()
        {
            EnvConfigParser parser = new EnvConfigParser(EnvironmentsXml("QA", QAEnvironmentXml));

            // With an empty Current, the selection stays QA while its entry is redefined with
            // another IPP base.
            parser.AddSyncEnvironmentsFromXml(EnvironmentsXml(string.Empty, QAEnvironmentXml.Replace("ipp.qa", "ipp.qa2")));

            Assert.Equal("QA", parser.SelectedEnvironmentName);
            Assert.Equal("https://ipp.qa2.example", parser.SelectedEnvironment.IPPBase);
        }

        [Fact]
        public void SerializedConfigLeavesProductionOutAndReadsBackTheSame()
        {
            EnvConfigParser parser = new EnvConfigParser(EnvironmentsXml("QA", QAEnvironmentXml));
            parser.AddSyncEnvironmentsFromXml(EnvironmentsXml(string.Empty, "<SyncEnvironment Name=\"Dev\"><IPPBase>https://ipp.dev.example</IPPBase></SyncEnvironment>"));

            string serialized = parser.GetSerializedEnvConfig();
            Assert.DoesNotContain("Production", serialized);

            EnvConfigParser readBack = new EnvConfigParser(serialized);
            Assert.Equal("QA", readBack.SelectedEnvironmentName);
            // The three are the built-in Production, which the parser adds itself, plus QA and
            // Dev. Dev gave only IPPBase, so its IDSBase reads back as the default.
            Assert.Equal(3, readBack.Environments.Count);
            Assert.Equal("https://ids.qa.example", readBack.Environments.Find("QA").IDSBase);
            Assert.Equal("https://stt.qa.example", readBack.Environments.Find("QA").STTBase);
            Assert.Equal("https://ipp.dev.example", readBack.Environments.Find("Dev").IPPBase);
            Assert.Equal(SyncEnvironment.IDSBaseDefault, readBack.Environments.Find("Dev").IDSBase);
        }
    }
}
