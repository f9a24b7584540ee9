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
        /// Kept out of XML serialization, so only the task's client, times, result and error are
        /// written with each entry.
        /// </summary>
        [XmlIgnore]
        public ISettings FileSettings { get; set; }
    }
}
