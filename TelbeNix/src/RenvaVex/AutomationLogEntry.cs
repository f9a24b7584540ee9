using System;
using System.Xml.Serialization;

namespace RenvaVex
{
    public class AutomationLogEntry : Settings
    {
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public bool IsSuccessful { get; set; }
        public string ErrorMessage { get; set; }
        public string TaskName { get; set; }
        public string ClientName { get; set; }

        /// <summary>
        /// The stored document of the run (a report print task's), written with the entry as a
        /// settings element of its type, so that the log page can fetch it.
        /// </summary>
        public ISettings FileSettings { get; set; }
    }
}
