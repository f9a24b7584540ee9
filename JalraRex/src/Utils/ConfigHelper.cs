/*
 * Reads and writes a client's configuration, which is stored in the Client table's Config column
 * as a compressed set of named byte entries. The default entry is "DATA", holding UTF-8 XML.
 * GetConfig and SaveClientConfig do the database round trip, ExtractConfigString unpacks one
 * entry, and the other methods edit XML: the version and DMS settings under
 * /ObbenixConfig/PelvaTor.TzClientConfig, and custom settings under a CustomSettings root.
 * SaveClientConfig rewrites the whole archive, keeping other entries and raising the version
 * before it stores.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using IxtaVik;

namespace JalraRex.Utils
{
    // ####################################################################
    /// <summary>
    /// Stellt Funktionen bereit um mit den Config-Informationen zu arbeiten, die zum Server übertragen wird.
    /// </summary>
    public static class ConfigHelper
    {
        public const string CustomSettingsNodeName = "CustomSettings";

        public static Int32 GetClientConfigVersion(String configString)
        {
            // Returns 0 for a blank string, invalid XML, a missing Version node or attribute, or a
            // value that is not a number; the empty catch absorbs the parse and attribute
            // failures.
            Int32 ret = 0;
            if (String.IsNullOrWhiteSpace(configString))
                return ret;
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(configString);
                XmlNode node = xd.SelectSingleNode("/ObbenixConfig/PelvaTor.TzClientConfig/Version");
                if (node != null)
                {
                    Int32.TryParse(node.Attributes["value"].Value, out ret);
                }
            }
            catch { }
            return ret;
        }

        public static TzCommandError GetConfig(TzNetClient TZ_CI, out String configString, String configName = "", Int32 clientId = -1, Boolean returnErrorWhenNotExists = false)
        {
            configString = String.Empty;
            // A clientId of -1 means the connection's own client.
            if (clientId == -1)
                clientId = TZ_CI.ClientID;

            TzDBManager DBM = new TzDBManager(TZ_CI, false);
            TzDataTable DT = null;
            DBM.Table = TzTable.Client;
            DBM.SelFlt = TzClientFilter.Config;
            DBM.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, clientId);

            TzCommandError err = DBM.dbSelect(out DT);
            if (err != TzCommandError.sqlNoError)
                return err;

            // A missing client row gives an empty configString with sqlNoError, unless
            // returnErrorWhenNotExists asks for sqlNoData.
            if (DT.Rows.Count == 0)
            {
                if (returnErrorWhenNotExists)
                    return TzCommandError.sqlNoData;
                return TzCommandError.sqlNoError;
            }

            //Config wurde gefunden
            configString = ExtractConfigString(DT, configName);

            return TzCommandError.sqlNoError;
        }

        public static String ExtractConfigString(TzDataTable dt, String configName = "")
        {
            Boolean hideAssert = false;
            String result = String.Empty;

            hideAssert = true;
            // Only the first row is read, and an empty table gives an empty string.
            if (dt.Rows.Count > 0)
            {
                result = ExtractConfigString(dt.Rows[0][TzClientFilter.Config].BytesValue, hideAssert, configName);
            }

            return result;
        }

        public static string ExtractConfigString(Byte[] config, Boolean hideAssert = false, String configName = "")
        {
            // A blank name falls back to the default entry "DATA", which is also the entry
            // SaveClientConfig writes by default.
            if (String.IsNullOrWhiteSpace(configName))
                configName = "DATA";

            try
            {
                Byte[] data;
                // Unzipping uses the configured compression level. A missing entry and any
                // exception during unzip or decoding both give an empty string, so a caller cannot
                // tell a corrupt archive from an absent entry.
                if (TzUtils.UnZipWithNames((int)TzTypesSettings.CompressionLevel, config).TryGetValue(configName, out data))
                {
                    return Encoding.UTF8.GetString(data);
                }
            }
            catch (Exception)
            {
                return String.Empty;
            }
            return String.Empty;
        }

        public static TzCommandError SaveClientConfig(INetClient TZ_CI, String configString, Int32 clientId = -1, String configName = "", Boolean autoIncrement = true, Boolean throwIncrementError = true)
        {
            if (String.IsNullOrWhiteSpace(configName))
                configName = "DATA";

            if (clientId == -1)
                clientId = TZ_CI.ClientID;
            
            TzDBManager DBM = new TzDBManager(TZ_CI, false);
            TzDataTable DT = null;
            DBM.Table = TzTable.Client;
            DBM.SelFlt = TzClientFilter.Config;
            DBM.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, clientId);

            TzCommandError err = DBM.dbSelect(out DT);
            if (err != TzCommandError.sqlNoError)
                return err;

            // Without a client row there is nothing to update.
            if (DT.Rows.Count == 0)
                return TzCommandError.sqlNoData;
            // The existing archive is unpacked so that entries other than configName survive the
            // rewrite.
            IDictionary<String, Byte[]> zip = TzUtils.UnZipWithNames((int)TzTypesSettings.CompressionLevel, DT.Rows[0][TzClientFilter.Config].BytesValue);

            if (autoIncrement)
            {
                try
                {
                    // An increment failure, such as invalid XML, is rethrown only when
                    // throwIncrementError is set; otherwise the unchanged string is saved.
                    configString = IncrementClientConfigVersion(configString);
                }
                catch
                {
                    if (throwIncrementError)
                        throw;
                }
            }

            zip[configName] = Encoding.UTF8.GetBytes(configString);
            
            DBM.Table = TzTable.Client;
            // The DBM used for the select is reused here, and the re-zipped archive replaces the
            // client's whole Config value.
            DBM.DataRow[TzClientFilter.Config].Value = TzUtils.ZipWithNames((int)TzTypesSettings.CompressionLevel, zip);
            DBM.UpdFlt = TzClientFilter.Config;
            DBM.Criteria.Add(TzClientFilter.ClientID, TzSQLOperator.Equal, clientId);

            err = DBM.dbUpdate();
            if (err != TzCommandError.sqlNoError)
                return err;

            return TzCommandError.sqlNoError;
        }

        public static String IncrementClientConfigVersion(String configString)
        {
            if (String.IsNullOrWhiteSpace(configString))
                return configString;

            // For example, a value of "7" becomes "8", and a value that is not a number parses to
            // 0 and becomes "1". Without a Version node the document comes back re-serialised but
            // otherwise unchanged. Invalid XML makes LoadXml throw.
            Int32 result = 0;

            XmlDocument xd = new XmlDocument();
            xd.LoadXml(configString);
            XmlNode node = xd.SelectSingleNode("/ObbenixConfig/PelvaTor.TzClientConfig/Version");
            if (node != null)
            {
                Int32.TryParse(node.Attributes["value"].Value, out result);
                node.Attributes["value"].Value = (result + 1).ToString();
            }
            return xd.InnerXml;
        }

        public static String GetDMSSettings(String configString)
        {
            if (String.IsNullOrWhiteSpace(configString))
                return null;
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(configString);
                // Returns the value attribute of DMSManagerSettings, or null for blank input, a
                // missing node or any XML failure.
                XmlNode node = xd.SelectSingleNode("/ObbenixConfig/PelvaTor.TzClientConfig/DMSManagerSettings");
                if (node != null)
                {
                    return node.Attributes["value"].Value;
                }
            }
            catch { }
            return null;
        }

        public static String SaveDMSSettings(String configString, String dmsSettings)
        {
            // Blank input and any XML failure return the original string. Without the node, the
            // document comes back re-serialised but with the same content.
            if (String.IsNullOrWhiteSpace(configString))
                return configString;
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.LoadXml(configString);
                XmlNode node = xd.SelectSingleNode("/ObbenixConfig/PelvaTor.TzClientConfig/DMSManagerSettings");
                if (node != null)
                {
                    node.Attributes["value"].Value = dmsSettings;
                }
                return xd.InnerXml;
            }
            catch { }
            return configString;
        }

        public static String GetDMSSettings(Byte[] config)
        {
            String configString = ExtractConfigString(config);
            if (String.IsNullOrWhiteSpace(configString))
                return null;
            return GetDMSSettings(configString);
        }

        public static String SaveCustomSettings(String configString, String settingsName, String settings)
        {
            //create new settings document if there was no configString
            XmlDocument xd = new XmlDocument();
            if (!String.IsNullOrWhiteSpace(configString))
                xd.LoadXml(configString);

            // Only a document whose root is CustomSettings is kept. Any other root, such as an
            // ObbenixConfig document, is wiped by RemoveAll and replaced with an empty
            // CustomSettings element, so its earlier content is lost.
            XmlNode n = xd.SelectSingleNode(String.Format("/{0}", CustomSettingsNodeName));
            if (n == null)
            {
                n = xd.CreateElement(CustomSettingsNodeName);
                xd.RemoveAll();
                xd.AppendChild(n);
            }

            //check for child
            XmlElement el = n[settingsName];
            // n[settingsName] returns the first child element with that name, so saving the same
            // name twice overwrites its text instead of adding a second element.
            if (el == null)
            {
                el = xd.CreateElement(settingsName);
                n.AppendChild(el);
            }

            // InnerText replaces any children with a single text node and escapes markup
            // characters in settings.
            el.InnerText = settings;

            return xd.InnerXml;
        }

        public static String GetCustomSettings(String configString, String settingsName)
        {
            if (String.IsNullOrWhiteSpace(configString))
                return String.Empty;
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(configString);

            // settingsName goes straight into the XPath, so it must be a valid element name.
            // Invalid XML in configString throws from LoadXml, since nothing here catches it.
            XmlNode n = xd.SelectSingleNode(String.Format("/{0}/{1}", CustomSettingsNodeName, settingsName));

            if (n == null)
                return String.Empty;

            return n.InnerText ?? String.Empty;
        }

        public static String[] GetCustomSettingsNames(String configString)
        {
            if (String.IsNullOrWhiteSpace(configString))
                return new String[0];

            XmlDocument xd = new XmlDocument();
            xd.LoadXml(configString);

            XmlNode n = xd.SelectSingleNode(String.Format("/{0}", CustomSettingsNodeName));

            if (n == null)
                return new String[0];

            List<String> result = new List<String>();
            // ChildNodes includes every node type, so text or comment children appear under names
            // such as #text or #comment.
            foreach (XmlNode cn in n.ChildNodes)
            {
                result.Add(cn.Name);
            }
            return result.ToArray();
        }
    }
}
