using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace IxtaVik
{
	/// <summary>
	/// Runs commands one after the other on a thread of its own (for libraries that must stay on
	/// one thread, like SMO); ProcessQuery hands a query over and waits for it, keeping the window
	/// messages running when withDoEvents. A derived class carries the commands out in
	/// ProcessingQuery, whose return value becomes the query's error code.
	/// </summary>
	public abstract class TzCommandManager : IDisposable
	{
		public class Query : IDisposable
		{
			public int cmd;
			public int err;
			public string msg;
			public object obj;
			public Guid ID { get; private set; }
			public int Cmd { get { return cmd; } }
			internal readonly ManualResetEvent done = new ManualResetEvent(false);

			protected void NewGuid()
			{
				ID = Guid.NewGuid();
			}

			public void Dispose()
			{
				done.Close();
			}
		}

		private readonly Queue<Query> queue = new Queue<Query>();
		private readonly AutoResetEvent queued = new AutoResetEvent(false);
		private Thread thread;
		private volatile bool running;
		protected bool withDoEvents;

		protected TzCommandManager()
		{
			Init();
		}

		protected virtual void Init()
		{
			running = true;
			thread = new Thread(ThreadMethod) { IsBackground = true, Name = GetThreadName() };
			thread.Start();
		}

		protected virtual void Done()
		{
			running = false;
			queued.Set();
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join(TimeSpan.FromSeconds(30));
			thread = null;
		}

		protected virtual string GetThreadName()
		{
			return GetType().Name;
		}

		/// <summary>Carries out a command; the result (0 = OK) becomes the query's err.</summary>
		protected virtual int ProcessingQuery(Query query)
		{
			query.msg = string.Format("Unknown command {0}", query.cmd);
			return -1;
		}

		public void ProcessQuery(Query query)
		{
			ProcessQuery(query, withDoEvents);
		}

		/// <summary>
		/// Runs a query on the manager's thread and waits for it; doEvents keeps the window
		/// messages running meanwhile.
		/// </summary>
		public void ProcessQuery(Query query, bool doEvents)
		{
			query.done.Reset();
			lock (queue)
				queue.Enqueue(query);
			queued.Set();
			while (!query.done.WaitOne(doEvents ? 50 : Timeout.Infinite))
			{
				if (Application.MessageLoop)
					Application.DoEvents();
			}
		}

		private void ThreadMethod()
		{
			while (running)
			{
				Query query = null;
				lock (queue)
					if (queue.Count > 0)
						query = queue.Dequeue();
				if (query == null)
				{
					queued.WaitOne();
					continue;
				}
				try
				{
					query.err = ProcessingQuery(query);
				}
				catch (Exception ex)
				{
					query.err = -1;
					query.msg = ex.Message;
					TzTypesSettings.LogException(GetThreadName(), ex);
				}
				query.done.Set();
			}
		}

		public void Dispose()
		{
			Done();
		}
	}

	/// <summary>
	/// The memory limits of a SQL Server instance, in MB, with their allowed ranges.
	/// </summary>
	public class SqlMemoryData
	{
		public int minValue;
		public int minValueMinimum;
		public int minValueMaximum;
		public int maxValue;
		public int maxValueMinimum;
		public int maxValueMaximum;
	}

	/// <summary>
	/// A database of a SQL Server instance and its primary file folder.
	/// </summary>
	public class SqlDatabase
	{
		public string Name { get; private set; }
		public string PrimaryFilePath { get; private set; }

		public SqlDatabase(string name, string primaryFilePath)
		{
			Name = name;
			PrimaryFilePath = primaryFilePath;
		}
	}
}
