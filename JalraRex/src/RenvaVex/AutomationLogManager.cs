using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxtaVik;

namespace RenvaVex
{
    /// <summary>
    /// The log of the automation's task runs: one XML file per run (Settings.Serialize) in the
    /// folder "Automation" of the server's log directory.
    /// </summary>
    public class AutomationLogManager
    {
        private readonly string directory = Path.Combine(TzTypesSettings.LogDirectory, "Automation");

        public void SaveLogEntry(AutomationLogEntry entry)
        {
            Directory.CreateDirectory(directory);
            string name = entry.StartDate.ToString("yyyyMMddHHmmssfff") + "_" + Guid.NewGuid().ToString("N") + ".xml";
            File.WriteAllText(Path.Combine(directory, name), Settings.Serialize(entry));
        }

        /// <summary>
        /// The runs of a client's tasks (its name ignoring case), oldest first; without a client
        /// (a session without one, as AutomationManager.SaveToXML lists the tasks) all runs.
        /// </summary>
        public List<AutomationLogEntry> GetLogs(string clientName)
        {
            if (!Directory.Exists(directory))
                return new List<AutomationLogEntry>();
            return Directory.GetFiles(directory, "*.xml")
                .Select(f => Settings.Deserialize<AutomationLogEntry>(File.ReadAllText(f)))
                .Where(e => e != null && (string.IsNullOrWhiteSpace(clientName) || StringComparer.OrdinalIgnoreCase.Equals(e.ClientName, clientName)))
                .OrderBy(e => e.StartDate)
                .ToList();
        }
    }
}
