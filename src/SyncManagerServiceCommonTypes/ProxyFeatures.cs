namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    /// <summary>
    /// Integer values for CompanyFileRegistrationInfo.ProxyFeaturesImplemented, which compares them
    /// by exact value.
    /// </summary>
    public static class ProxyFeatures
    {
        public static readonly int NotSpecified = 0;
        /// <summary>
        /// Client and Proxy implementations support AddPayload(), GetNextPayload() methods
        /// </summary>
        public static readonly int ChunkedPayloadTransfer = 1;
    }
}
