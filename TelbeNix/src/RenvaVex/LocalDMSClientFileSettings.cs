/*
 * Adds a client name, taken from the first file path part, to the local DMS file settings.
 */
using System.Xml.Serialization;
using TelbeNix;

namespace RenvaVex
{
    public class LocalDMSClientFileSettings : LocalDMSFileSettings, IDMSClientFileSettings
    {
        /// <summary>
        /// clientName 
        /// </summary>
        public string ClientName { get; set; }

        protected override void OnSetFileParts(string[] fileParts)
        {
            // The client name is set before the base hook runs; this needs at least one element.
            ClientName = fileParts[0];
            base.OnSetFileParts(fileParts);
        }
    }
}
