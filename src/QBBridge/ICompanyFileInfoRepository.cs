/*
 * Declares a repository for adding, removing and finding company file registration info by file
 * path, and an internal contract for reading and writing that info as one string.
 */
using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;

namespace Intuit.IntuitSyncManager.QBBridge
{
    public interface ICompanyFileInfoRepository
    {
        void AddCompanyFileInfo(CompanyFileRegistrationInfo registrationInfo);
        void RemoveCompanyFileInfo(string pathToCompanyFile);
        CompanyFileRegistrationInfo GetInfoForCompanyFileByPath(string pathToCompanyFile);
    }

    internal interface ICompanyFileInfoRepositoryPersist
    {
        string GetPersistedInfo();
        void PersistInfo(string info);
    }
}
