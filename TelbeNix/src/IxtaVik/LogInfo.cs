namespace IxtaVik {
	/// <summary>
	/// A log or log archive an ILogRetreiver lists; View shows it in its LogViewer.
	/// </summary>
	public class LogInfo {
		public LogInfo(string logName) {
			LogName = logName;
		}

		public string LogName { get; private set; }

		public LogViewerControl LogViewer { get; set; }

		public void View(object obj) {
			if (LogViewer != null)
				LogViewer.ShowLog(this);
		}

		public override string ToString() {
			return LogName;
		}
	}
}
