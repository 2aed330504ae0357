/*
 * Maps each SyncService value to an absolute Uri for one chosen SyncEnvironment. The constructor,
 * or any later ConfigureEnv call, copies the environment's name and production flag, rebuilds the
 * whole map from the environment's base addresses plus fixed paths, and logs the result unless the
 * name is Production. Callers then read endpoints through the indexer, which throws for any
 * service with no entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Intuit.IntuitSyncManager.SyncServicesConfig
{
    [SuppressMessage("Microsoft.Design", "CA1039:ListsAreStronglyTyped", Justification = "External, not available for UI version dependency")]
    internal class SyncServiceUrlProvider
    {
        /// <summary>
        /// Filled only by PopulateServiceUris and fully replaced on each ConfigureEnv call.
        /// </summary>
        private Dictionary<SyncService, Uri> serviceUriMap;

        public SyncServiceUrlProvider(SyncEnvironment selectedEnv)
        {
            // The map must exist before ConfigureEnv runs, because PopulateServiceUris clears and
            // refills it.
            this.serviceUriMap = new Dictionary<SyncService, Uri>();
            this.ConfigureEnv(selectedEnv);
        }

        public string ConfigurationName
        {
            get;
            private set;
        }

        public bool IsProduction
        {
            get;
            private set;
        }

        /// <summary>
        /// Every current SyncService member gets an entry, so the exception only fires for a value
        /// cast from an out-of-range integer or a member added to the enum without a matching line
        /// in PopulateServiceUris.
        /// </summary>
        public Uri this[SyncService service]
        {
            get
            {
                Uri val;
                if (!this.serviceUriMap.TryGetValue(service, out val))
                {
                    throw new InvalidOperationException(string.Format("Unknown Sync Service:{0}", service));
                }

                return val;
            }
        }

        /// <summary>
        /// Order matters: IsProduction must be set before PopulateServiceUris picks the OAuth host,
        /// and ConfigurationName before the dump checks it.
        /// </summary>
        public void ConfigureEnv(SyncEnvironment syncEnv)
        {
            this.ConfigurationName = syncEnv.Name;
            this.IsProduction = syncEnv.IsProduction;
            this.PopulateServiceUris(syncEnv);
            this.DumpUrisIfNonProduction();
        }

        private void PopulateServiceUris(SyncEnvironment syncEnv)
        {
            // Clearing first keeps no entries from a previously configured environment.
            this.serviceUriMap.Clear();

            this.serviceUriMap[SyncService.IPPBase] = BuildUri(syncEnv.IPPBase, string.Empty);
            this.serviceUriMap[SyncService.GetOAuthTokensForUser] = BuildUri(syncEnv.IPPBase, "App/Sync/GetOAuthTokensForUser");
            this.serviceUriMap[SyncService.GetOAuthTokensForQBNCookies] = BuildUri(syncEnv.IPPBase, "App/Sync/GetOAuthTokens");
            this.serviceUriMap[SyncService.PHNotifySyncProgress] = BuildUri(syncEnv.IPPBase, "App/Sync/UpdateSyncProgress");
            this.serviceUriMap[SyncService.AppSyncLogon] = BuildUri(syncEnv.IPPBase, "AppSync/Logon");
            this.serviceUriMap[SyncService.GetUserInfo] = BuildUri(syncEnv.IPPBase, "/api/v1/user/current");
            this.serviceUriMap[SyncService.DoesUserExists] = BuildUri(syncEnv.IPPBase, "/api/qb/v1/Account/DoesUserExist");
            this.serviceUriMap[SyncService.LoginUserV1] = BuildUri(syncEnv.IPPBase, "/api/qb/v1/Account/LoginUser");
            this.serviceUriMap[SyncService.RegisterIPPAccountV1] = BuildUri(syncEnv.IPPBase, "/api/qb/v1/Account/RegisterUser");
            this.serviceUriMap[SyncService.ForgetPasswordLink] = BuildUri(syncEnv.IPPBase, "/Account/ForgotPassword");
            this.serviceUriMap[SyncService.GetAppAPI] = BuildUri(syncEnv.IPPBase, "/api/qb/v1/Profile/Apps");
            this.serviceUriMap[SyncService.GetTokenAPI] = BuildUri(syncEnv.IPPBase, "/api/qb/v1/Session/Token");
            this.serviceUriMap[SyncService.HydrateAPI] = BuildUri(syncEnv.IPPBase, "/Session/Hydrate/");
            this.serviceUriMap[SyncService.IPPPing] = BuildUri(syncEnv.IPPBase, "/api/v1/Ping");
            this.serviceUriMap[SyncService.IPPPPulseCheck] = BuildUri(syncEnv.IPPBase, "/api/v1/account/PulseCheck");
            this.serviceUriMap[SyncService.LearnMoreAboutSync] = BuildUri(syncEnv.IPPBase, "/go/qbnirvana_learnsync");
            this.serviceUriMap[SyncService.QBTrackAPI] = BuildUri(syncEnv.IPPBase, "/trackapi/TrackingActions");

            // These two services sit on the IDSBase host even though the enum lists them among the
            // IPPBase entries.
            this.serviceUriMap[SyncService.SyncManagerVersionInfo] = BuildUri(syncEnv.IDSBase, "syncclientthrottle/upgrade/v2");
            this.serviceUriMap[SyncService.ThrottlingService] = BuildUri(syncEnv.IDSBase, "syncclientthrottle/sync/v2");

            this.serviceUriMap[SyncService.IDSBase] = BuildUri(syncEnv.IDSBase, string.Empty);
            this.serviceUriMap[SyncService.Authenticate] = BuildUri(syncEnv.IDSBase, "administrative/authenticate");
            this.serviceUriMap[SyncService.GetCompaniesAvailableV2] = BuildUri(syncEnv.IDSBase, "sb/company/v2/availableList");
            this.serviceUriMap[SyncService.WriteBackWebService] = BuildUri(syncEnv.IDSBase, "sb/dataservices/writeback/WriteBackServiceBean");
            this.serviceUriMap[SyncService.CreateCompanyV2] = BuildUri(syncEnv.IDSBase, "sb/company/v2/create");
            this.serviceUriMap[SyncService.CompanyInitialize] = BuildUri(syncEnv.IDSBase, "/sb/company/v2/initialize/{0}");
            // The Mobilink server gets its own base address and no path.
            this.serviceUriMap[SyncService.MobilinkServerUrl] = BuildUri(syncEnv.Mobilink, string.Empty);
            this.serviceUriMap[SyncService.SupportabilityLogger] = BuildUri(syncEnv.STTBase, "Supportability/MilestoneLoggerServlet");

            // The OAuth endpoint does not come from the environment's base addresses; only the
            // production flag picks between two fixed hosts.
            if (this.IsProduction)
            {
                // Notes: OAuth Service is on a different host
                this.serviceUriMap[SyncService.OAuthCreateConsumer] = BuildUri(SyncEnvironment.OAuthBaseURIProduction, "/oauth/v1/create_consumer", "appToken=YOUR_APP_TOKEN");
            }
            else
            {
                // Every non-production environment shares this one host, whatever its other base
                // addresses are.
                this.serviceUriMap[SyncService.OAuthCreateConsumer] = BuildUri("https://oauth-e2e.example", "/oauth/v1/create_consumer", "appToken=YOUR_APP_TOKEN");
            }
        }

        /// <summary>
        /// UriBuilder treats a base string without a scheme as http.
        /// </summary>
        private static Uri BuildUri(string baseUri, string path)
        {
            UriBuilder uriBuilder = new UriBuilder(baseUri);
            uriBuilder.Path = path;

            return uriBuilder.Uri;
        }

        private static Uri BuildUri(string baseUri, string path, string query)
        {
            UriBuilder uriBuilder = new UriBuilder(baseUri);
            uriBuilder.Path = path;
            // UriBuilder adds the leading "?" to the query.
            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        private void DumpUrisIfNonProduction()
        {
            // The check is by configuration name, case-sensitive, not by IsProduction, so an
            // environment flagged production under another name still gets its URIs logged.
            if (string.Compare(this.ConfigurationName, "Production") == 0)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("Sync service uris");
            sb.Append(Environment.NewLine);

            // Dictionary enumeration order is not guaranteed, so the listed order may differ from
            // the order of insertion.
            foreach (var key in serviceUriMap.Keys)
            {
                sb.AppendFormat("Service:{0} Uri:{1}{2}", key, serviceUriMap[key], Environment.NewLine);
            }
            // The whole listing goes out as one multi-line debug message through the shared
            // logger.
            Intuit.IntuitSyncManager.QBBridge.QBBridgeSharedFactory.GetLogger().LogDebug("SyncServiceUrlProvider", sb.ToString());
        }
    }
}
