/*
 * Holds the settings for one file in a list and decides whether two settings objects name the same
 * file.
 */
using System;
using System.Collections.Generic;
using RenvaVex;
using TelbeNix;

namespace TelbeNix
{
    public class KendoxFilesProxySettings : Settings, IBaseListFileProxySettings, IFileProxySettings
    {
        public KendoxFilesProxySettings()
        {
            FieldValues = new List<FieldValue>();
        }

        public string ListName
        {
            get;
            set;
        }

        private string _listID;
        /// <summary>
        /// Returns ListName while no ID is set, so an object with only ListName "A" matches one
        /// whose ListID is "A".
        /// </summary>
        public string ListID
        {
            get
            {
                if (!string.IsNullOrEmpty(_listID))
                {
                    return _listID;
                }
                return ListName;
            }
            set
            {
                _listID = value;
            }
        }

        public List<FieldValue> FieldValues { get; set; }

        public string FileName { get; set; }

        public DateTime ModifyDate { get; set; }

        /// <summary>
        /// Identity uses only the type, the effective ListID and FileName. FieldValues and
        /// ModifyDate are ignored, and any other IFileProxySettings type never matches.
        /// </summary>
        public bool AreSameID(IFileProxySettings fileSettings) => fileSettings is KendoxFilesProxySettings other && ListID == other.ListID && FileName == other.FileName;
    }
}
