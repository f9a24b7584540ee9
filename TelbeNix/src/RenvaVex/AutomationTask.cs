/*
 * Holds one scheduled automation job: its action settings, its schedule inputs (ValueDate,
 * Frequency, LastExecution) and its run status, and saves or restores itself as XML text. The next
 * run time is not stored. ExecutionDate and DateFormat ask the object that
 * AutomationHelper.GetFrequencyAttribute returns for the current Frequency each time they are
 * read, and CompareTo orders tasks by that computed date.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace RenvaVex
{
    [Serializable]
    public class AutomationTask : Settings, IComparable<AutomationTask>
    {
        /// <summary>
        /// Runs the parameterless constructor first, so CreationDate and ValueDate are set to now
        /// before the settings, a never-run LastExecution (MinValue) and Manual frequency are
        /// applied.
        /// </summary>
        public AutomationTask(IActionSettings settings)
            : this()
        {
            Settings = settings;
            LastExecution = DateTime.MinValue;
            Frequency = TaskFrequency.Manual;
        }

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor; on Deserialize the saved
        /// values then overwrite both timestamps.
        /// </summary>
        public AutomationTask()
        {
            CreationDate = DateTime.Now;
            ValueDate = DateTime.Now;
        }

        public DateTime ValueDate { get; set; }
        public DateTime LastExecution { get; set; }
        public TaskFrequency Frequency { get; set; }
        public bool IsExecuting { get; set; }
        public bool IsLastSuccessfull { get; set; }
        public string LastError { get; set; }
        public string Name { get; set; }
        public string ClientName { get; set; }
        public string UserName { get; set; }
        public DateTime CreationDate { get; set; }
        public string FiscalYearName { get; set; }
        public Guid ID { get; set; }
        public IActionSettings Settings { get; set; }

        public DateTime ExecutionDate
        {
            get { return AutomationHelper.GetFrequencyAttribute(Frequency).GetExecutionDate(ValueDate, LastExecution); }
        }

        public string DateFormat
        {
            get { return AutomationHelper.GetFrequencyAttribute(Frequency).DateFormat; }
        }

        public string Details
        {
            get
            {
                if (Settings != null)
                {
                    return Settings.Details;
                }
                return string.Empty;
            }
        }

        public string Serialize()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AutomationTask));
            StringWriter sw = new StringWriter();
            XmlWriter writer = XmlWriter.Create(sw);
            serializer.Serialize(writer, this);
            return sw.ToString();
        }

        public static AutomationTask Deserialize(string savedTask)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AutomationTask));
            using (TextReader reader = new StringReader(savedTask))
            {
                return serializer.Deserialize(reader) as AutomationTask;
            }
        }


        public int CompareTo(AutomationTask other)
        {
            // Orders ascending by next execution date, so sorting a list puts the task that is due
            // earliest first.
            return ExecutionDate.CompareTo(other.ExecutionDate);
        }
    }
}
