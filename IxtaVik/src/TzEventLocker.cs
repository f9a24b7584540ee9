using System.Threading;

namespace IxtaVik
{
	/// <summary>
	/// Counts nested Lock/Unlock calls so event handlers can skip work while a fill is running.
	/// </summary>
	public class TzEventLocker
	{
		private int m_count;
		private readonly bool m_nested;

		/// <param name="lockDefault">true: every Lock needs its own Unlock; false: one Unlock releases all.</param>
		public TzEventLocker(bool lockDefault)
		{
			m_nested = lockDefault;
		}

		public bool Locked { get { return m_count > 0; } }

		public bool Unlocked { get { return m_count == 0; } }

		public void Lock()
		{
			Interlocked.Increment(ref m_count);
		}

		public void Unlock()
		{
			if (!m_nested)
				Interlocked.Exchange(ref m_count, 0);
			else if (Interlocked.Decrement(ref m_count) < 0)
				Interlocked.Exchange(ref m_count, 0);
		}
	}
}
