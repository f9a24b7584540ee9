namespace AlmeDex
{
    using System.IO;
    using System.Linq;
    using IxtaVik;

    /// <summary>
    /// The logs of the application server: the files the server lists in its state (Logs table),
    /// read from the server's log folder on this machine.
    /// </summary>
    internal class ServerLogRetreiver : ILogRetreiver
    {
        private readonly TzServerAgent agent;

        public ServerLogRetreiver(TzServerAgent agent)
        {
            this.agent = agent;
        }

        public LogInfo[] GetExistingLogs()
        {
            return agent.obbenixLogs.ToArray();
        }

        public LogInfo[] GetLogArchives(LogInfo log)
        {
            return new LogInfo[0];
        }

        public string GetLogContent(LogInfo log)
        {
            string path = Path.Combine(TzTypesSettings.LogDirectory, log.LogName);
            if (!File.Exists(path)) return string.Empty;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        public void ClearLog(LogInfo log)
        {
            string path = Path.Combine(TzTypesSettings.LogDirectory, log.LogName);
            if (File.Exists(path)) File.WriteAllText(path, string.Empty);
        }
    }
}
