/*
 * Identifies a DMS file kept in local storage, with its own ID, profile ID and name. It converts
 * to and from plain local proxy settings. FromProxyFileSettings copies the root, dates-folder and
 * path-part settings, then passes the parts to the virtual OnSetFileParts hook so that subclasses
 * can parse typed fields from them. ToProxyFileSettings builds a plain LocalFilesProxySettings
 * from the same values.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using TelbeNix;

namespace RenvaVex
{
    public class LocalDMSFileSettings : LocalFilesProxySettings, IDMSFileSettings
    {
        #region Properties
        public Guid ID { get; set; }
        public Guid ProfileID { get; set; }
        public string Name { get; set; }
        #endregion

        #region Constructor
        public LocalDMSFileSettings()
            : base()
        {
            // Each new instance gets a fresh GUID.
            ID = Guid.NewGuid();
        }

        #endregion

        #region Functions

        /// <summary>
        /// takes the settings from proxy file settings
        /// </summary>
        /// <param name="proxyFileSettings"></param>
        public void FromProxyFileSettings(IFileProxySettings proxyFileSettings)
        {
            LocalFilesProxySettings tempFileSettings = proxyFileSettings as LocalFilesProxySettings;
            UseClientRoot = tempFileSettings.UseClientRoot;
            UseDatesSubFolder = tempFileSettings.UseDatesSubFolder;
            // The list reference itself is assigned, so both objects share one FileParts list; the
            // hook receives an array copy.
            FileParts = tempFileSettings.FileParts;
            OnSetFileParts(tempFileSettings.FileParts.ToArray());
        }

        /// <summary>
        /// writes the settings in proxy file settings object
        /// </summary>
        public IFileProxySettings ToProxyFileSettings()
        {
            // The new object also shares this instance's FileParts list rather than a copy.
            return new LocalFilesProxySettings
            {
                UseClientRoot = this.UseClientRoot,
                UseDatesSubFolder = this.UseDatesSubFolder,
                FileParts = this.FileParts
            };
        }

        /// <summary>
        /// The name is returned unchanged.
        /// </summary>
        public string GetFileName(string fileName) => fileName;

        /// <summary>
        /// This does nothing here; client, invoice and transaction subclasses override it to parse
        /// their fields from the path parts.
        /// </summary>
        protected virtual void OnSetFileParts(string[] fileParts)
        {
        }

        public bool IsCorrect
        {
            get { return true; }
        }

        #endregion
    }
}
