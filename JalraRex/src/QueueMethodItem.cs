using System;
using IxtaVik;

namespace JalraRex
{
	/// <summary>
	/// A method a session runs after its current command (TzNetClient.QueueMethod), with the
	/// command's result and the state given.
	/// </summary>
	internal class QueueMethodItem
	{
		public readonly Action<TzCommandError, object> method;
		public readonly object state;

		public QueueMethodItem(Action<TzCommandError, object> method, object state)
		{
			this.method = method;
			this.state = state;
		}
	}
}
