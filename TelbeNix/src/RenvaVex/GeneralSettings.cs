/*
 * Declares several settings types: a generic list and a single-value wrapper over ISettings items,
 * server login data whose type, validity and label the base class reads through overrides,
 * per-file list data with a fallback identifier, and a pause length.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using TelbeNix;

namespace RenvaVex
{
    public partial class SettingsList<T> : List<T>, ISettings, IXmlSerializable where T : ISettings
    {
    }

    public class SettingsWrapper<T> : Settings where T : ISettings
    {
        public T Settings { get; set; }
    }

    public class SharePointLoginSettings : BaseDMSGeneralSettings
    {
        public string Server { get; set; }
        public string Login { get; set; }
        public string Domain { get; set; }
        public string Password { get; set; }
        public bool IsOnlineCredentials { get; set; }

        protected override DMSType OnGetDMSType()
        {
            return DMSType.SharePoint;
        }

        /// <summary>
        /// Valid only when Server and Login are both non-blank; Domain, Password and
        /// IsOnlineCredentials are not checked.
        /// </summary>
        protected override bool OnGetIsCorrect()
        {
            return (!string.IsNullOrWhiteSpace(Server) && !string.IsNullOrWhiteSpace(Login));
        }

        protected override string[] OnIgnoreCompareProperties()
        {
            return null;
        }

        protected override string OnGetInfoString()
        {
            return Server;
        }
    }

    public partial class SharePointFilesProxySettings : Settings, IBaseListFileProxySettings
    {
        private string _listID;
        public SharePointFilesProxySettings()
        {
            FieldValues = new List<FieldValue>();
        }

        public string ListName { get; set; }

        public List<FieldValue> FieldValues { get; set; }

        public string FileName { get; set; }

        public DateTime ModifyDate { get; set; }

        /// <summary>
        /// Falls back to ListName while no ID was set or the set ID is empty: ListName "Docs" with
        /// no ID gives "Docs", and setting "" brings the fallback back.
        /// </summary>
        public string ListID { get => !string.IsNullOrEmpty(_listID) ? _listID : ListName; set => _listID = value; }
    }

    public class SleepSettings : Settings
    {

        /// <summary>
        /// Chains to the int constructor, so a new instance starts with SleepTime 0.
        /// </summary>
        public SleepSettings()
            : this(0)
        {
        }

        public SleepSettings(int sleepTime)
        {
            SleepTime = sleepTime;
        }

        public int SleepTime { get; set; }
    }
}
