/*
 * Starts an in-process sync manager service and drives it through a client against a temporary
 * company file, printing each result to the console. The client's events are hooked first. It then
 * sets the file up, starts a sync, reads file and user info, and registers the current process. It
 * disables the file and retries the sync, repeats setup, and finally clears the settings. Cleanup
 * in the finally block always runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;
using Intuit.IntuitSyncManager.SyncManagerServiceConsumer;
using Intuit.IntuitSyncManager.SyncManagerStandIn;

namespace Intuit.IntuitSyncManager.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            SyncManagerService syncManager = new SyncManagerService();
            // Started before any client call and stopped only in the finally block, so it spans
            // every step below.
            syncManager.Start();

            string companyFile = Path.Combine(Path.GetTempPath(), "ExampleCompany.qbw");
            // The path must name an existing file before setup refers to it.
            File.WriteAllText(companyFile, "company file");
            try
            {
                SyncManagerServiceClient client = new SyncManagerServiceClient();
                // Handlers are attached before any request, so events raised during setup or sync
                // are printed.
                client.SyncProgressEvent += (sender, e) => Console.WriteLine("Progress: {0}", e);
                client.SetupCompletedEvent += (sender, e) => Console.WriteLine("Setup completed: {0}", e.file);
                client.SyncCompletedEvent += (sender, e) => Console.WriteLine("Sync completed: {0}", e.file);

                FileSetupRequest setupRequest = new FileSetupRequest("123145", companyFile, "Example Company", new QBVersionInfo(23, 0, 1, 5));
                QBDBSyncUserCredentials credentials = new QBDBSyncUserCredentials("syncuser", "secret");
                OAuthCredentials oauthCredentials = new OAuthCredentials { ConsumerKey = "consumer", ConsumerKeySecret = "consumer-secret", AccessKey = "access", AccessKeySecret = "access-secret" };
                client.SetupCompanyFile(setupRequest, credentials, oauthCredentials);

                Console.WriteLine("Start sync: {0}", client.StartSyncForCompanyFile(companyFile));

                FileSyncInfo fileInfo = client.GetFileInfo(companyFile);
                Console.WriteLine("File info: setup {0}, sync {1}, schedule {2}, type {3}, last sync {4}",
                    fileInfo.SetupStatus, fileInfo.SyncStatus, fileInfo.SyncState, fileInfo.TypeOfSync, fileInfo.LastSuccessfulSyncTime);
                Console.WriteLine("Sync user: {0}", client.GetSyncUserInformation(companyFile));

                int processId = Process.GetCurrentProcess().Id;
                client.RegisterQBInstanceInformation(new QBInstanceInfo(processId, 23, "Enterprise"));
                // Polls for up to 5000 ms in case registration becomes visible only after the call
                // returns. On timeout, the next line still prints whatever GetQBInstance returns.
                SpinWait.SpinUntil(() => syncManager.GetQBInstance(processId) != null, 5000);
                Console.WriteLine("Registered QB instance: {0}", syncManager.GetQBInstance(processId));

                client.EnableDisableCompanyFile(companyFile, false);
                Console.WriteLine("Start sync after disabling: {0}", client.StartSyncForCompanyFile(companyFile));

                try
                {
                    // Only FileSetupSyncErrorException is caught here. Any other exception skips
                    // the clear step and goes straight to the finally block.
                    client.SetupCompanyFile(setupRequest, credentials, oauthCredentials);
                }
                catch (FileSetupSyncErrorException ex)
                {
                    Console.WriteLine("Setting up again: {0}", ex.errorCode);
                }

                Console.WriteLine("Clear sync settings: {0}", client.ClearSyncSettings(companyFile, setupRequest.DisplayName));
            }
            finally
            {
                // Runs even when a step throws, so neither the temp file nor the service outlives
                // the run.
                File.Delete(companyFile);
                syncManager.Stop();
            }
        }
    }
}
