/*
 * Holds the settings for the client-dependent action that prints a report. They name a report
 * collection, language and report, a List & Label export target as the file type, and a storage ID
 * and name. The detail text joins localized labels with the storage and report names.
 */
using System;
using combit.ListLabel21;
using RenvaVex;
using IxtaVik;

namespace RenvaVex
{
    public class PrintReportSettings : Settings, IActionSettings
    {
        public PrintReportSettings():base()
        {
        }

        /// <summary>
        /// the ID for the collection
        /// </summary>
        public int ReportCollectionID { get; set; }

        /// <summary>
        /// the language used in the report
        /// </summary>
        public int ReportLanguage { get; set; }
        public string ReportName { get; set; }
        /// <summary>
        /// This holds the List &amp; Label export target enum value that selects the output format.
        /// </summary>
        public LlExportTarget FileType { get; set; }
        public Guid StorageID { get; set; }
        public string StorageName { get; set; }
        #region IActionSettings Members


        public bool ClientDependent
        {
            get { return true; }
        }

        public ActionType ActionType
        {
            get { return ActionType.ReportAction; }
        }

        public string Details
        {
            get
            {
                // The second label starts with its own space, so the result reads like "Storage: X
                // Report Name: Y".
                return TzLocalization.CreateText(307054, "Storage: ") + StorageName + TzLocalization.CreateText(307055, " Report Name: ") +
                    ReportName;
            }
        }

        #endregion
    }
}
