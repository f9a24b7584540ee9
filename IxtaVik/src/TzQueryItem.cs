using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace IxtaVik
{
	public delegate void NullEventHandler();

	public delegate void Bool2EventHandler(bool value);

	public delegate void QueryEventHandler(TzQuery query);

	/// <summary>
	/// A query waiting in a session's queue for its answer. The processing side sets the answer
	/// with SetResult; a waiter gets it from WaitResult, an asynchronous caller through callback
	/// (on context's thread when one is given).
	/// </summary>
	public class TzQueryItem
	{
		private readonly ManualResetEvent done = new ManualResetEvent(false);

		public TzQuery ReadQuery { get; private set; }
		public TzQuery Result { get; private set; }
		public ISynchronizeInvoke context;
		public Action<TzQuery> callback;

		public TzQueryItem(TzQuery readQuery)
		{
			ReadQuery = readQuery;
		}

		public bool IsDone { get { return done.WaitOne(0); } }

		/// <summary>
		/// The answer is ready: hands it to the callback, or to the waiter.
		/// </summary>
		public void SetResult(TzQuery result)
		{
			Result = result;
			Action<TzQuery> handler = callback;
			if (handler != null)
			{
				if (context != null && context.InvokeRequired)
					context.BeginInvoke(handler, new object[] { result });
				else
					handler(result);
			}
			done.Set();
		}

		/// <summary>
		/// Waits for the answer, calling handler between the checks.
		/// </summary>
		public void Wait(NullEventHandler handler)
		{
			while (!done.WaitOne(100))
			{
				if (handler != null)
					handler();
			}
		}

		/// <summary>
		/// Waits for the answer and returns it; withEvents keeps the window messages running meanwhile.
		/// </summary>
		public TzQuery WaitResult(bool withEvents, NullEventHandler handler)
		{
			Wait(() =>
			{
				if (withEvents && Application.MessageLoop)
					Application.DoEvents();
				if (handler != null)
					handler();
			});
			return Result;
		}

		/// <summary>
		/// Releases every waiter, also when no answer came.
		/// </summary>
		public void UnBlock()
		{
			done.Set();
		}
	}

	/// <summary>
	/// The queries of a session waiting to be processed, in arrival order.
	/// </summary>
	public class TzQueryQueue
	{
		private readonly Queue<TzQueryItem> queue = new Queue<TzQueryItem>();

		public int Count
		{
			get { lock (queue) return queue.Count; }
		}

		public TzQueryItem Enqueue(TzQuery query)
		{
			TzQueryItem item = new TzQueryItem(query);
			lock (queue)
				queue.Enqueue(item);
			return item;
		}

		/// <summary>The oldest item, or null when the queue is empty.</summary>
		public TzQueryItem Dequeue()
		{
			lock (queue)
				return queue.Count > 0 ? queue.Dequeue() : null;
		}
	}

	/// <summary>
	/// A timer (System.Threading.Timer) whose callback runs on context's thread when one is given;
	/// a tick that comes while the previous one still runs is skipped unless reentrant.
	/// </summary>
	public class TimerEx : IDisposable
	{
		private readonly System.Threading.Timer timer;
		private readonly TimerCallback callback;
		private readonly ISynchronizeInvoke context;
		private readonly bool reentrant;
		private int running;

		public TimerEx(TimerCallback callback, int dueTime, int period, object state = null, ISynchronizeInvoke context = null, bool reentrant = false)
		{
			this.callback = callback;
			this.context = context;
			this.reentrant = reentrant;
			timer = new System.Threading.Timer(OnTimer, state, dueTime, period <= 0 ? Timeout.Infinite : period);
		}

		private void OnTimer(object state)
		{
			if (!reentrant && Interlocked.Exchange(ref running, 1) == 1)
				return;
			try
			{
				if (context != null && context.InvokeRequired)
					context.Invoke(callback, new object[] { state });
				else
					callback(state);
			}
			finally
			{
				Interlocked.Exchange(ref running, 0);
			}
		}

		public bool Change(int dueTime, int period)
		{
			return timer.Change(dueTime, period <= 0 ? Timeout.Infinite : period);
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}
}
