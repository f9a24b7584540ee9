/*
 * Identifies a file in a DocuWare list by list and file ID, together with the field values, file
 * name and modification date that come with it. ListID falls back to the list name when no
 * explicit ID is stored. AreSameID decides file identity from these two IDs alone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TelbeNix;

namespace RenvaVex
{
    public class DocuwareFilesProxySettings : Settings, IBaseListFileProxySettings
    {
        private string _listID;

        #region Constructor

        public DocuwareFilesProxySettings():base()
        {
            // FileID starts at -1 rather than 0, and FieldValues starts as an empty list rather
            // than null.
            FileID = -1;
            FieldValues = new List<FieldValue>();
        }
        #endregion


        #region Properties
        public string ListName { get; set; }

        public List<FieldValue> FieldValues { get; set; }
        #endregion

        #region IDocuwareFileProxySettings Members


        public int FileID { get; set; }

        /// <summary>
        /// For example, if _listID is null and ListName is "Invoices", ListID returns "Invoices";
        /// setting ListID to "" restores that fallback.
        /// </summary>
        public string ListID { get { return string.IsNullOrEmpty(_listID) ? ListName : _listID; } set { _listID = value; } }

        public string FileName { get; set; }

        public DateTime ModifyDate { get; set; }

        /// <summary>
        /// Only the type, ListID and FileID are compared; FileName, ModifyDate and FieldValues do
        /// not affect identity.
        /// </summary>
        public bool AreSameID(IFileProxySettings fileSettings) => fileSettings is DocuwareFilesProxySettings other && ListID == other.ListID && FileID == other.FileID;
        #endregion
    }
}
