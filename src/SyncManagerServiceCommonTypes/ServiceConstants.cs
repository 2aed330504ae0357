/*
 * Holds the fixed local named-pipe address for the sync manager service.
 */
namespace Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes
{
    public class ServiceConstants
    {
        public static readonly string serviceNamedPipeURI = "net.pipe://localhost/SyncManager245390431CC9428283F12AA12E41EA9E";
    }
}
