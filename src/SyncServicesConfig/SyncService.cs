/*
 * Lists the remote endpoints whose URIs SyncServiceUrlProvider builds and serves by key.
 */
using System.Diagnostics.CodeAnalysis;

namespace Intuit.IntuitSyncManager.SyncServicesConfig
{
    public enum SyncService
    {
        IPPBase = 0,
        GetOAuthTokensForUser,
        GetOAuthTokensForQBNCookies,
        PHNotifySyncProgress,
        SyncManagerVersionInfo,
        /// <summary>
        /// The explicit values match what implicit numbering already gives; a member added before
        /// one of them would make two names share a value, and those names would overwrite each
        /// other as keys in the provider's map.
        /// </summary>
        IDSBase = 5,
        Authenticate,
        GetCompaniesAvailableV2,
        WriteBackWebService,
        MobilinkServerUrl,
        SupportabilityLogger = 10,

        AppSyncLogon,
        GetUserInfo,
        CreateCompanyV2,
        DoesUserExists,
        LoginUserV1 = 15,
        RegisterIPPAccountV1,
        ForgetPasswordLink,
        OAuthCreateConsumer,
        GetAppAPI,
        GetTokenAPI = 20,
        HydrateAPI,
        IPPPing,
        IPPPPulseCheck,
        LearnMoreAboutSync,
        QBTrackAPI = 25,
        ThrottlingService,
        CompanyInitialize
    }
}
