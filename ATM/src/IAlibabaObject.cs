/*
 * Contract for a wrapped remote object identified by a Guid, whose calls go through a proxy that
 * can be set.
 */
using System;

namespace ATM
{
	public interface IAlibabaObject
	{
		Guid ID { get; }
		string ObjectName { get; }
		object Obj { get; }

		object GetProperty(string property);

		object SetProperty(string property, object value);

		object InvokeMethod(string method, object[] args);

		void SetProxy(IAlibabaProxy proxy);
	}

}
