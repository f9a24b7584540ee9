using System;
using System.Data;
using System.Threading;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// The lock a session's command holds on a database (the master lock, taken with an empty
	/// database id, is strong: it holds every database). TzSQLHelper keeps one per database and
	/// hands out copies that tell a waiting command who holds it.
	/// </summary>
	public class CmdLockInfo
	{
		public Guid lockID;
		public TzCommand lockedCMD;
		public Guid lockedCMDGuid;
		public string userName;
		public DateTime lockTime;
		public bool Elapsed;
		private bool isStrong;
		private Thread thread;

		public CmdLockInfo()
		{
		}

		public CmdLockInfo(CmdLockInfo info)
		{
			lockID = info.lockID;
			lockedCMD = info.lockedCMD;
			lockedCMDGuid = info.lockedCMDGuid;
			userName = info.userName;
			lockTime = info.lockTime;
			isStrong = info.isStrong;
			thread = info.thread;
		}

		public bool IsLocked { get { return lockID != Guid.Empty; } }
		public bool IsStrongLocked { get { return IsLocked && isStrong; } }
		public bool isAliveThread { get { return thread != null && thread.IsAlive; } }

		public void Lock(Guid id, TzCommand cmd, Guid cmdGuid, string user, bool strong)
		{
			lockID = id;
			lockedCMD = cmd;
			lockedCMDGuid = cmdGuid;
			userName = user;
			isStrong = strong;
			lockTime = DateTime.Now;
			thread = Thread.CurrentThread;
		}

		public void UnLock()
		{
			lockID = Guid.Empty;
			isStrong = false;
			thread = null;
		}

		public string ToLog()
		{
			return ToString("; ");
		}

		public string ToString(string separator)
		{
			return string.Join(separator, "Command: " + lockedCMD, "User: " + userName, "Since: " + lockTime);
		}

		/// <summary>The lock as the one-row table "LockInfo" sent to the waiting client.</summary>
		public DataTable ToTable()
		{
			DataTable table = new DataTable("LockInfo");
			table.Columns.Add("cmd", typeof(int));
			table.Columns.Add("cmdID", typeof(Guid));
			table.Columns.Add("login", typeof(string));
			table.Columns.Add("startTime", typeof(DateTime));
			table.Rows.Add((int)lockedCMD, lockedCMDGuid, userName, lockTime);
			return table;
		}
	}
}
