/*
 * Loads one embedded SQL script from the executing assembly and derives its version from the
 * resource name, so scripts can be ordered by version. ScriptEventsArgs hands a manager and a
 * script to event handlers along with a settable cancel flag, and TzScriptComparer orders any
 * IComparable values.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
	public class TzScriptFile : IComparable
	{
		private string m_name;
		private string m_scriptName;
		private string m_sqlScript;
		private TzVersion m_version;

		public TzScriptFile(string scriptName)
		{
			m_scriptName = scriptName;
			// Strips the resource prefix and the last extension, e.g.
			// "JalraRex.Resources.SQLScripts.2.1.sql" becomes "2.1", which is handed to TzVersion.
			m_name = Path.GetFileNameWithoutExtension(m_scriptName.Replace("JalraRex.Resources.SQLScripts.",string.Empty));
            m_version = new TzVersion(m_name);

			Stream oS = Assembly.GetExecutingAssembly().GetManifestResourceStream(m_scriptName);
			using (StreamReader sReader = new StreamReader(oS))
			{
				m_sqlScript = sReader.ReadToEnd();
			}
		}

		public TzVersion Version
		{
			get
			{
				return m_version;
			}
		}

		public string SqlScript
		{
			get
			{
				return m_sqlScript;
			}
		}

		#region IComparable Members

		/// <summary>
		/// Compares by version only.
		/// </summary>
		public int CompareTo(object obj)
		{
			TzScriptFile other = obj as TzScriptFile;
			return Version.CompareTo(other.Version);
		}

		#endregion

		public override string ToString()
		{
			return m_version.ToString();
		}
	}

    public class ScriptEventsArgs : EventArgs
	{
		private TzDBManager m_dbm;
		private TzScriptFile m_scriptFile;
		private bool m_cancelEvent;

		public ScriptEventsArgs(TzDBManager dbm, TzScriptFile scriptFile)
		{
			m_scriptFile = scriptFile;
			m_cancelEvent = false;
			m_dbm = dbm;
		}

		public TzDBManager Manager
		{
			get
			{
				return m_dbm;
			}
		}

		public TzScriptFile ScriptFile
		{
			get
			{
				return m_scriptFile;
			}
		}

		public bool CancelEvent
		{
			get
			{
				return m_cancelEvent;
			}
			set
			{
				m_cancelEvent = value;
			}
		}
	}

	internal class TzScriptComparer<T> : Comparer<T>
	{
		public override int Compare(T x, T y)
		{
			// Values that are not both IComparable compare as equal.
			if (x is IComparable && y is IComparable)
			{
				IComparable xIComparable = x as IComparable;
				IComparable yIComparable = y as IComparable;
				return xIComparable.CompareTo(yIComparable);
			}
			return 0;
		}
	}
}
