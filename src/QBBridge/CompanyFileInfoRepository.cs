/*
 * Keeps an in-memory map of company file registrations keyed by company file path and mirrors it
 * to a persisted XML document through an ICompanyFileInfoRepositoryPersist. Each public call that
 * passes its argument check takes a named system mutex, loads the persisted XML on first use, and
 * then reads or changes the map. Any change rewrites the whole document. Loading turns each
 * CFRegInfo element into a registration through the ValueFromElement helpers, and persisting turns
 * each registration back into an element through the AddXmlElement helpers, so element names on
 * both sides must stay in step. Read, parse and write failures are logged as warnings, not thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes;


namespace Intuit.IntuitSyncManager.QBBridge
{
    /// <summary>
    /// Repository of company file registration information. This type tracks all company files registered
    /// by earlier runs of the same service and provide the list of all company files for which the service
    /// should be running.
    /// </summary>
    class CompanyFileInfoRepository : ICompanyFileInfoRepository
    {
        const string RootElementName = "CFRegDB";
        const string RegInfoElementName = "CFRegInfo";

        /// <summary>
        /// Matches every CFRegInfo element that is a direct child of a CFRegDB element anywhere in
        /// the document, which is the shape PersistRepository writes.
        /// </summary>
        const string XPathForRegInfoElements = "//" + RootElementName + "/" + RegInfoElementName;

        /// <summary>
        /// Set once a read of the persisted store returns text. Until then each public call retries
        /// the load, and PersistRepository writes nothing.
        /// </summary>
        bool repositoryLoaded;
        /// <summary>
        /// Registrations keyed by PathToCompanyFile, read and changed by the public methods only
        /// while the mutex is held.
        /// </summary>
        Dictionary<string, Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo> registrations;
        ICompanyFileInfoRepositoryPersist cfInfoPersist;
        Mutex repositorySyncMutex;

        ILogger logger;

        public CompanyFileInfoRepository(ICompanyFileInfoRepositoryPersist cfInfoPersist)
        {
            this.repositoryLoaded = false;
            // Keys compare without regard to case, so "C:\Data\File1" and "c:\data\file1" name the
            // same registration, and adding the second replaces the first.
            this.registrations = new Dictionary<string, Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo>(StringComparer.OrdinalIgnoreCase);
            this.cfInfoPersist = cfInfoPersist;

            // A named mutex is shared by every instance in any process on the machine that opens
            // the same name. Passing false means the creating thread does not own it yet.
            this.repositorySyncMutex = new Mutex(false, "RepositorySyncMutex");

            this.logger = QBBridgeSharedFactory.GetLogger();
        }

        #region ICompanyFileInfoRepository Members

        /// <summary>
        /// Stores a registration under its company file path, replacing any entry for the same
        /// path. The whole map is persisted only when the stored object changes; a null argument is
        /// logged and ignored.
        /// </summary>
        public void AddCompanyFileInfo(Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo registrationInfo)
        {
            if (registrationInfo == null)
            {
                logger.LogWarning("CompanyFileInfoRepository", "Obtained a null registration info during AddCompanyFileInfo");
                return;
            }

            Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo existingInfo;
            
            try
            {
                // The load check runs inside the lock, so loading and the change that follows
                // happen as one step for every holder of the mutex.
                this.AcquireLock();
                if (!this.IsRepositoryLoaded())
                {
                    this.LoadPersistedContents();
                }

                // existingInfo stays null when the path is new.
                this.registrations.TryGetValue(registrationInfo.PathToCompanyFile, out existingInfo);

                // V.IMPORTANT: Caller of this API is expected to send us an object that is different from the one 
                // we already have when there are changes between the registrationInfo and our existing reg info. We rely on this
                // to determine when our repository is modified and needs to be persisted.
                if (existingInfo == null || existingInfo != registrationInfo)
                {
                    // The indexer adds or overwrites, so a second registration for the same path
                    // never leaves two entries.
                    this.registrations[registrationInfo.PathToCompanyFile] = registrationInfo;
                    this.PersistRepository();
                }
            }
            finally
            {
                this.ReleaseLock();
            }

            // Logged after the lock is released, including when nothing changed.
            logger.LogDebug("CompanyFileInfoRepository", "Added company file registration info:{0}", registrationInfo);
        }

        /// <summary>
        /// Drops the entry for a path, matched without regard to case. It persists only when an
        /// entry was actually removed; an unknown path leaves the store untouched.
        /// </summary>
        public void RemoveCompanyFileInfo(string pathToCompanyFile)
        {
            if (string.IsNullOrEmpty(pathToCompanyFile))
            {
                logger.LogWarning("CompanyFileInfoRepository", "Obtained a null or empty pathToCompanyFile during RemoveCompanyFileInfo");
                return;
            }

            try
            {
                this.AcquireLock();
                if (!this.IsRepositoryLoaded())
                {
                    this.LoadPersistedContents();
                }

                if (this.registrations.ContainsKey(pathToCompanyFile))
                {
                    this.registrations.Remove(pathToCompanyFile);
                    this.PersistRepository();
                }
            }
            finally
            {
                this.ReleaseLock();
            }

            logger.LogDebug("CompanyFileInfoRepository", "Removed company file registration info for company file path:{0}", pathToCompanyFile);
        }

        /// <summary>
        /// Returns the stored registration for a path, or null when none is registered. A null path
        /// makes ContainsKey throw ArgumentNullException, which reaches the caller after the
        /// finally block releases the mutex.
        /// </summary>
        public Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo GetInfoForCompanyFileByPath(string pathToCompanyFile)
        {
            Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo registrationInfo = null;
            try
            {
                this.AcquireLock();
                if (!this.IsRepositoryLoaded())
                {
                    this.LoadPersistedContents();
                }

                if (this.registrations.ContainsKey(pathToCompanyFile))
                {
                    registrationInfo = this.registrations[pathToCompanyFile];
                }
            }
            finally
            {
                this.ReleaseLock();
            }
            
            return registrationInfo;
        }

        #endregion

        private bool IsRepositoryLoaded()
        {
            return this.repositoryLoaded;
        }

        /// <summary>
        /// Rebuilds the complete XML document from the map and hands it to the persist object. An
        /// entry that fails to convert is left out of the written document instead of stopping the
        /// write.
        /// </summary>
        private void PersistRepository()
        {
            // Writing before the persisted contents were read would overwrite the registrations in them
            if (!this.IsRepositoryLoaded())
            {
                return;
            }

            // Write out latest repository contents to XML string
            try
            {
                XmlDocument xmlRepositoryDoc = new XmlDocument();

                XmlElement repositoryRootNode = xmlRepositoryDoc.CreateElement(RootElementName);
                xmlRepositoryDoc.AppendChild(repositoryRootNode);

                foreach (Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo registration in this.registrations.Values)
                {
                    XmlElement registrationInfoNode = xmlRepositoryDoc.CreateElement(RegInfoElementName);

                    // A partly filled element is discarded when conversion fails. For example, a
                    // registration whose QBInstallationFolder is null throws in ToUpperInvariant
                    // and is omitted.
                    if (CompanyFileRegistrationInfoToXml(registration, registrationInfoNode))
                    {
                        repositoryRootNode.AppendChild(registrationInfoNode);
                    }
                }

                // Format XML string and persist it
                using (StringWriter sw = new StringWriter())
                {
                    using (XmlTextWriter xw = new XmlTextWriter(sw))
                    {
                        xw.Formatting = Formatting.Indented;
                        xmlRepositoryDoc.Save(xw);
                    }
                    // The persist object receives the whole indented document as one string on
                    // every change.
                    this.cfInfoPersist.PersistInfo(sw.ToString());
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning("QBBridge", "An error occurred while persisting the company file info repository; Error:{0}", ex);
            }
        }

        /// <summary>
        /// Merges registrations from the stored XML into the map. An element that fails to convert
        /// is skipped on its own, while a malformed document is logged and merges nothing.
        /// </summary>
        private void LoadPersistedContents()
        {
            string repositoryContents = null;
            try
            {
                // Null means the read failed, and the repository stays unloaded. Empty means
                // nothing was stored yet, and the repository counts as loaded with no entries.
                repositoryContents = this.GetPersistedInfo();
                if (string.IsNullOrEmpty(repositoryContents))
                {
                    return;
                }

                XmlDocument xmlRepositoryDoc;
                xmlRepositoryDoc = new XmlDocument();
                // Clearing the resolver keeps the parser from fetching external entities or DTDs
                // named in the stored text.
                xmlRepositoryDoc.XmlResolver = null;
                xmlRepositoryDoc.LoadXml(repositoryContents);

                XmlNodeList registrationNodes = xmlRepositoryDoc.SelectNodes(XPathForRegInfoElements);
                foreach (XmlNode registrationNode in registrationNodes)
                {
                    Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo registrationInfo = 
                        CompanyFileRegistrationInfoFromXml(registrationNode);

                    if (registrationInfo != null)
                    {
                        // A later element with the same path, in any case, replaces an earlier
                        // one.
                        this.registrations[registrationInfo.PathToCompanyFile] = registrationInfo;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning("QBBridge", "An error occurred while loading the company file info repository; Error:{0}", ex);
            }
            finally
            {
                // Contents that could not be read are read again by the next call
                this.repositoryLoaded = repositoryContents != null;
            }
        }

        /// <summary>
        /// Wraps the persist object's read so a throwing store yields null, which leaves the
        /// repository marked as not loaded.
        /// </summary>
        private string GetPersistedInfo()
        {
            string xmlRepositoryContents = null;
            try
            {
                xmlRepositoryContents = this.cfInfoPersist.GetPersistedInfo();
            }
            catch (Exception ex)
            {
                logger.LogWarning("QBBridge", "An error occurred while reading the persisted company file info repository; Error:{0}", ex);
            }

            return xmlRepositoryContents;
        }

        private void ReleaseLock()
        {
            this.repositorySyncMutex.ReleaseMutex();
        }

        /// <summary>
        /// WaitOne blocks with no timeout. The calling thread owns the mutex, so ReleaseLock must
        /// run on that same thread, which the try/finally in each public method ensures.
        /// </summary>
        private void AcquireLock()
        {
            this.repositorySyncMutex.WaitOne();
        }

        /// <summary>
        /// Builds a registration from one CFRegInfo element, or returns null. The eight constructor
        /// values are required: a missing element throws ArgumentException, and a short field that
        /// is empty, not numeric or outside -32768..32767 throws in short.Parse. Each failure is
        /// logged here, and the caller skips the element.
        /// </summary>
        private Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo CompanyFileRegistrationInfoFromXml(XmlNode cfInfoNode)
        {
            Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo registrationInfo = null;
            try
            {
                // This code will throw an exception if required values are missing from the XML node

                // Read values for the parameters required for small constructor
                string pathToCompanyFile;
                ValueFromElement(cfInfoNode, "PathToCompanyFile", out pathToCompanyFile);

                string pathToQBInstallation;
                ValueFromElement(cfInfoNode, "PathToQBInstallation", out pathToQBInstallation);

                string qbStratum;
                ValueFromElement(cfInfoNode, "Stratum", out qbStratum);

                string qbFlavor;
                ValueFromElement(cfInfoNode, "Flavor", out qbFlavor);

                short dataFileVersion;
                ValueFromElement(cfInfoNode, "DataFileVersion", out dataFileVersion);

                short flavorID;
                ValueFromElement(cfInfoNode, "FlavorID", out flavorID);

                short majorVersion;
                ValueFromElement(cfInfoNode, "MajorVersion", out majorVersion);

                short releaseNumber;
                ValueFromElement(cfInfoNode, "ReleaseNumber", out releaseNumber);

                // Read value for proxy features
                int proxyFeatures;
                // Optional field. A missing element or text such as "abc" leaves
                // ProxyFeatures.NotSpecified, while "6" yields 6.
                ValueFromElement(cfInfoNode, "ProxyFeaturesImplemented", ProxyFeatures.NotSpecified, out proxyFeatures);

                // Create registration object based on values
                registrationInfo = new Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo(pathToCompanyFile,
                    pathToQBInstallation, qbStratum, qbFlavor, dataFileVersion, flavorID, majorVersion, releaseNumber);
                registrationInfo.ProxyFeaturesImplemented = proxyFeatures;
            }
            catch (Exception ex)
            {
                logger.LogWarning("QBBridge", "An error occurred while creating company file registration info from XML; Error:{0}", ex);
            }
            return registrationInfo;
        }

        /// <summary>
        /// Appends one child element per registration field to the given node. It returns false,
        /// after logging, if any field throws. PathToQBInstallation is written from
        /// QBInstallationFolder and read back into the constructor's installation path argument.
        /// </summary>
        private bool CompanyFileRegistrationInfoToXml(Intuit.IntuitSyncManager.SyncManagerServiceCommonTypes.CompanyFileRegistrationInfo cfRegInfo, XmlElement cfRegInfoNode)
        {
            bool success = false;
            try
            {
                AddXmlElement(cfRegInfoNode, "PathToCompanyFile", cfRegInfo.PathToCompanyFile);

                // For legacy/back-compat reasons we include this as ALL UPPER CASE in the registration info file
                AddXmlElement(cfRegInfoNode, "PathToQBInstallation", cfRegInfo.QBInstallationFolder.ToUpperInvariant());

                AddXmlElement(cfRegInfoNode, "Stratum", cfRegInfo.Stratum);
                AddXmlElement(cfRegInfoNode, "Flavor", cfRegInfo.Flavor);
                AddXmlElement(cfRegInfoNode, "DataFileVersion", cfRegInfo.DataFileVersion);
                AddXmlElement(cfRegInfoNode, "FlavorID", cfRegInfo.FlavorID);
                AddXmlElement(cfRegInfoNode, "MajorVersion", cfRegInfo.MajorVersion);
                AddXmlElement(cfRegInfoNode, "ReleaseNumber", cfRegInfo.ReleaseNumber);
                AddXmlElement(cfRegInfoNode, "ProxyFeaturesImplemented", cfRegInfo.ProxyFeaturesImplemented);
                success = true;
            }
            catch (Exception ex)
            {
                logger.LogWarning("QBBridge", "An error occurred while converting company file registration info to XML; Error:{0}", ex);
            }
            return success;
        }

        /// <summary>
        /// Optional int reader. The default stands unless the element exists, is non-empty and
        /// parses as an invariant-culture integer, so bad text never throws here.
        /// </summary>
        private static void ValueFromElement(XmlNode cfInfoNode, string elementName, int defaultValue, out int value)
        {
            value = defaultValue;
            XmlNode valueNode = cfInfoNode.SelectSingleNode(elementName);
            if (valueNode != null && !string.IsNullOrEmpty(valueNode.InnerText))
            {
                int valueFromXml = 0;
                if (int.TryParse(valueNode.InnerText, NumberStyles.Integer, CultureInfo.InvariantCulture, out valueFromXml))
                {
                    value = valueFromXml;
                }
            }
        }

        /// <summary>
        /// Required short reader. It passes on the missing-element exception and lets short.Parse
        /// throw: "27" gives 27, while "70000" throws OverflowException.
        /// </summary>
        private static void ValueFromElement(XmlNode cfInfoNode, string elementName, out short value)
        {
            string valueString;
            CompanyFileInfoRepository.ValueFromElement(cfInfoNode, elementName, out valueString);
            value = short.Parse(valueString, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Required string reader. SelectSingleNode with a bare name looks only at direct child
        /// elements, and a present but empty element yields an empty string rather than an error.
        /// </summary>
        private static void ValueFromElement(XmlNode cfInfoNode, string elementName, out string value)
        {
            value = null;
            XmlNode valueNode = cfInfoNode.SelectSingleNode(elementName);
            if (valueNode == null)
            {
                throw new ArgumentException(string.Format("Cannot get parameter value for CompanyFileRegistrationInfo; Element {0}", elementName));
            }
            value = valueNode.InnerText;
        }

        /// <summary>
        /// Numbers are written with the invariant "D" format, so 27 becomes "27" and -5 becomes
        /// "-5", which the readers parse back with the invariant culture.
        /// </summary>
        private static void AddXmlElement(XmlElement parentNode, string childElementName, short value)
        {
            CompanyFileInfoRepository.AddXmlElement(parentNode, childElementName, value.ToString("D", CultureInfo.InvariantCulture));
        }

        private static void AddXmlElement(XmlElement parentNode, string childElementName, int value)
        {
            CompanyFileInfoRepository.AddXmlElement(parentNode, childElementName, value.ToString("D", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Setting InnerText stores plain text that is escaped on save, so paths containing &amp;
        /// or &lt; come back unchanged when loaded.
        /// </summary>
        private static void AddXmlElement(XmlElement parentNode, string childElementName, string value)
        {
            XmlElement childNode = parentNode.OwnerDocument.CreateElement(childElementName); ;
            childNode.InnerText = value;
            parentNode.AppendChild(childNode);
        }
    }
}
