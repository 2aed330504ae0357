/*
 * Models named sync environments, each a set of four service base addresses, and a parser that
 * builds the list of them from XML configuration. The collection raises CollectionModified after
 * every add, insert, replace, remove or clear, and the parser listens to it to keep its selected
 * environment valid. The parser always starts with a built-in Production environment using the
 * default addresses, then adds or replaces user-defined environments from the configuration and
 * selects the one named under Current if it exists. GetSerializedEnvConfig writes the selection
 * and user-defined environments back in the same XML shape the parser reads.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.ObjectModel;

namespace Intuit.IntuitSyncManager.SyncServicesConfig
{
    public class SyncEnvironment
    {
        public const string IPPBaseDefault = "https://appcenter.example";
        public const string IDSBaseDefault = "https://services.example";
        public const string MobilinkUriDefault = "https://datasync.example";
        public const string STTBaseProduction = "https://support.example";
        public const string STTBaseDefaultForNewEnv = "https://newenv-stt.example";
        public const string OAuthBaseURIProduction = "https://oauth.example";
        public const string OAuthBaseURIInternal = "https://oauthws.internal.example";

        public string Name { get; set; }
        public string IPPBase { get; set; }
        public string IDSBase { get; set; }
        public string Mobilink { get; set; }
        public string STTBase { get; set; }
        public bool IsBuiltIn { get; private set; }

        /// <summary>
        /// True only when all four addresses equal the production defaults under a case-sensitive
        /// culture comparison, whatever the name. A new environment starts with those defaults, so
        /// it reports true until an address changes.
        /// </summary>
        public bool IsProduction
        {
            get
            {
                if ((string.Compare(this.IPPBase, SyncEnvironment.IPPBaseDefault) == 0) && (string.Compare(this.IDSBase, SyncEnvironment.IDSBaseDefault) == 0) && (string.Compare(this.Mobilink, SyncEnvironment.MobilinkUriDefault) == 0) && (string.Compare(this.STTBase, SyncEnvironment.STTBaseProduction) == 0))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Every address starts at the production default, so a configuration entry needs only the
        /// addresses that differ.
        /// </summary>
        public SyncEnvironment(string name)
        {
            this.Name = name;
            this.IPPBase = SyncEnvironment.IPPBaseDefault;
            this.IDSBase = SyncEnvironment.IDSBaseDefault;
            this.Mobilink = SyncEnvironment.MobilinkUriDefault;
            this.STTBase = SyncEnvironment.STTBaseProduction;
            this.IsBuiltIn = false;
        }

        /// <summary>
        /// Built-in environments are skipped by GetSerializedEnvConfig and are never replaced by
        /// configuration entries of the same name.
        /// </summary>
        public SyncEnvironment(string name, bool isBuiltIn)
            : this(name)
        {
            this.IsBuiltIn = isBuiltIn;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// Collection&lt;T&gt; routes every change through the four protected overrides below, so Add,
    /// Insert, Remove, the indexer setter and Clear all raise CollectionModified.
    /// </summary>
    public class SyncEnvironmentCollection : Collection<SyncEnvironment>
    {
        public event EventHandler CollectionModified;

        public SyncEnvironmentCollection()
            : base()
        {
        }

        /// <summary>
        /// Returns the first environment whose name matches without regard to case, or null. Names
        /// are not kept unique here, so a later duplicate is never found.
        /// </summary>
        public SyncEnvironment Find(string envName)
        {
            SyncEnvironment result = null;
            foreach (SyncEnvironment item in this.Items)
            {
                if (string.Compare(envName, item.Name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    result = item;
                    break;
                }
            }
            return result;
        }

        protected override void InsertItem(int index, SyncEnvironment item)
        {
            base.InsertItem(index, item);
            // The event fires after the base change, so handlers already see the new contents.
            this.OnCollectionModified();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.OnCollectionModified();
        }

        protected override void SetItem(int index, SyncEnvironment item)
        {
            base.SetItem(index, item);
            this.OnCollectionModified();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this.OnCollectionModified();
        }

        private void OnCollectionModified()
        {
            if (this.CollectionModified != null)
            {
                CollectionModified(this, EventArgs.Empty);
            }
        }
    }

    public class EnvConfigParser
    {
        public SyncEnvironmentCollection Environments { get; private set; }
        public string SelectedEnvironmentName { get; private set; }
        /// <summary>
        /// Holds the object found for SelectedEnvironmentName. The CollectionModified handler
        /// refreshes it when that entry is replaced.
        /// </summary>
        public SyncEnvironment SelectedEnvironment { get; private set; }

        public event EventHandler SelectedEnvironmentChanged;

        public EnvConfigParser(string envConfig)
        {
            this.Initialize(envConfig);
        }

        /// <summary>
        /// Names not present in Environments are ignored, and the selection stays unchanged.
        /// </summary>
        public void SetSelectedEnvironment(string envName)
        {
            SyncEnvironment selectedEnv = this.Environments.Find(envName);
            if (selectedEnv != null)
            {
                this.SelectEnvironment(envName);
            }
        }

        /// <summary>
        /// Merges environments from an XML string into the current list. Malformed XML is ignored
        /// without notice, and the Current element in it does not change the selection.
        /// </summary>
        public void AddSyncEnvironmentsFromXml(string envConfigXml)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(envConfigXml);

                this.AddSyncEnvironmentsFromXml(doc);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Returns the selected name and all non-built-in environments as indented XML without a
        /// declaration, or an empty string if building it throws. Production is left out because
        /// Initialize recreates it on every load.
        /// </summary>
        public string GetSerializedEnvConfig()
        {
            string result = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();

                XmlElement docRoot = doc.CreateElement("SyncEnvironmentConfig");
                doc.AppendChild(docRoot);

                XmlElement nodeCurrentEnv = doc.CreateElement("Current");
                // The name is written as it was passed to SelectEnvironment, which may differ in
                // case from the environment's own name.
                nodeCurrentEnv.InnerText = this.SelectedEnvironmentName;
                docRoot.AppendChild(nodeCurrentEnv);

                XmlElement nodeEnvironments = doc.CreateElement("SyncEnvironments");
                docRoot.AppendChild(nodeEnvironments);

                for (int i = 0; i < this.Environments.Count; i++)
                {
                    SyncEnvironment env = this.Environments[i];

                    // don't serialize in-built environments
                    if (env.IsBuiltIn)
                    {
                        continue;
                    }

                    XmlElement nodeEnv = doc.CreateElement("SyncEnvironment");
                    nodeEnvironments.AppendChild(nodeEnv);

                    XmlAttribute attrName = doc.CreateAttribute("Name");
                    attrName.Value = env.Name;
                    nodeEnv.Attributes.Append(attrName);

                    XmlElement nodeIPPBase = doc.CreateElement("IPPBase");
                    nodeIPPBase.InnerText = env.IPPBase;
                    nodeEnv.AppendChild(nodeIPPBase);

                    XmlElement nodeIDSBase = doc.CreateElement("IDSBase");
                    nodeIDSBase.InnerText = env.IDSBase;
                    nodeEnv.AppendChild(nodeIDSBase);

                    XmlElement nodeMobilink = doc.CreateElement("Mobilink");
                    nodeMobilink.InnerText = env.Mobilink;
                    nodeEnv.AppendChild(nodeMobilink);


                    XmlElement nodeSTTBase = doc.CreateElement("STTBase");
                    nodeSTTBase.InnerText = env.STTBase;
                    nodeEnv.AppendChild(nodeSTTBase);
                    
                }

                using (StringWriter sw = new StringWriter())
                {
                    using (XmlTextWriter xw = new XmlTextWriter(sw))
                    {
                        xw.Formatting = Formatting.Indented;
                        doc.WriteContentTo(xw);
                        result = sw.ToString();
                    }
                }
            }
            catch (Exception)
            { }
            return result;
        }

        /// <summary>
        /// Rebuilds the environment list from scratch. Adding Production raises CollectionModified
        /// while SelectedEnvironmentName is still null, so the handler finds no match and calls
        /// SelectEnvironment with Production. That raises SelectedEnvironmentChanged once, before
        /// the lines below set the same values again.
        /// </summary>
        private void Initialize(string envConfig)
        {
            // Detaches the handler from any earlier list so changes to that list no longer affect
            // the selection.
            if (this.Environments != null)
            {
                this.Environments.CollectionModified -= Environments_CollectionModified;
            }

            // Initialize list of known environments with in-built environment
            this.Environments = new SyncEnvironmentCollection();
            this.Environments.CollectionModified += this.Environments_CollectionModified;

            // always have production as the default
            SyncEnvironment productionEnv = new SyncEnvironment("Production", true);
            this.Environments.Add(productionEnv);
            this.SelectedEnvironmentName = productionEnv.Name;
            this.SelectedEnvironment = productionEnv;

            // With no configuration, the parser holds only Production, and it is selected.
            if (string.IsNullOrEmpty(envConfig))
            {
                return;
            }

            // Any exception here is swallowed, and Production stays selected.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(envConfig);

                this.AddSyncEnvironmentsFromXml(doc);

                // Current is applied only after all environments are added, so it may name any of
                // them. An unknown name keeps Production.
                XmlNode nodeActiveEnv = doc.SelectSingleNode("/SyncEnvironmentConfig/Current");
                if (nodeActiveEnv != null)
                {
                    string activeEnvName = nodeActiveEnv.InnerText;
                    SyncEnvironment selectedEnv = this.Environments.Find(activeEnvName);
                    if (selectedEnv != null)
                    {
                        this.SelectEnvironment(activeEnvName);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Each entry needs a non-empty Name attribute. Missing or blank address elements keep the
        /// production default, so &lt;SyncEnvironment
        /// Name="Test"&gt;&lt;IPPBase&gt;x&lt;/IPPBase&gt;&lt;/SyncEnvironment&gt; differs from
        /// Production only in IPPBase.
        /// </summary>
        private void AddSyncEnvironmentsFromXml(XmlDocument doc)
        {
            XmlNodeList nodeEnvs = doc.SelectNodes("/SyncEnvironmentConfig/SyncEnvironments/SyncEnvironment");
            foreach (XmlNode nodeEnv in nodeEnvs)
            {
                XmlAttribute attrEnvName = nodeEnv.Attributes["Name"];
                if (attrEnvName == null || string.IsNullOrEmpty(attrEnvName.Value))
                {
                    continue;
                }

                SyncEnvironment newEnv = new SyncEnvironment(attrEnvName.Value);

                string ippBase = GetChildNodeText(nodeEnv, "IPPBase");
                if (!string.IsNullOrEmpty(ippBase))
                {
                    newEnv.IPPBase = ippBase;
                }

                string idsBase = GetChildNodeText(nodeEnv, "IDSBase");
                if (!string.IsNullOrEmpty(idsBase))
                {
                    newEnv.IDSBase = idsBase;
                }

                string mobilink = GetChildNodeText(nodeEnv, "Mobilink");
                if (!string.IsNullOrEmpty(mobilink))
                {
                    newEnv.Mobilink = mobilink;
                }

                string sttBase = GetChildNodeText(nodeEnv, "STTBase");
                if (!string.IsNullOrEmpty(sttBase))
                {
                    newEnv.STTBase = sttBase;
                }

                // A name matching an existing user-defined environment replaces it through the
                // indexer, which raises CollectionModified and lets the handler point
                // SelectedEnvironment at the new object. A name matching Production, in any case,
                // is skipped.
                SyncEnvironment existingEnv = this.Environments.Find(newEnv.Name);
                if (existingEnv != null)
                {
                    // don't overwrite in-built environments
                    if (existingEnv.IsBuiltIn)
                    {
                        continue;
                    }
                    this.Environments[this.Environments.IndexOf(existingEnv)] = newEnv;
                    continue;
                }
                
                this.Environments.Add(newEnv);
            }
        }

        /// <summary>
        /// If the selected name no longer exists, the selection falls back to Production. Otherwise
        /// the selected object is looked up again in case its entry was replaced.
        /// </summary>
        private void Environments_CollectionModified(object sender, EventArgs e)
        {
            // check if currently selected environment was removed
            if (this.Environments.Find(this.SelectedEnvironmentName) == null)
            {
                this.SelectEnvironment("Production");
            }
            else
            {
                // or replaced by a new definition
                this.SelectedEnvironment = this.Environments.Find(this.SelectedEnvironmentName);
            }
        }

        /// <summary>
        /// Raises SelectedEnvironmentChanged only when the name differs without regard to case. The
        /// new name is stored in the given spelling, and SelectedEnvironment becomes null if no
        /// environment carries it.
        /// </summary>
        private void SelectEnvironment(string environmentName)
        {
            // if currently selected env itself, nothing to do
            if (string.Compare(this.SelectedEnvironmentName, environmentName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            this.SelectedEnvironmentName = environmentName;
            this.SelectedEnvironment = this.Environments.Find(this.SelectedEnvironmentName);

            this.OnSelectedEnvironmentChanged();
        }

        private void OnSelectedEnvironmentChanged()
        {
            if (this.SelectedEnvironmentChanged != null)
            {
                this.SelectedEnvironmentChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the trimmed text of the first child element with the given name, or an empty
        /// string when that element is missing or empty. Whitespace-only text also ends up empty,
        /// so callers keep their defaults.
        /// </summary>
        private static string GetChildNodeText(XmlNode node, string childNodeName)
        {
            string result = string.Empty;
            XmlNode childNode = node[childNodeName];
            if (childNode != null && (!string.IsNullOrEmpty(childNode.InnerText)))
            {
                result = childNode.InnerText.Trim();
            }
            return result;
        }
    }
}
