/*
 * Service side of the pipe link. A single shared instance keeps every object it creates or returns
 * in a map keyed by Guid. Each call looks up the incoming object by its ID and acts on the
 * registered instance. Unknown IDs make calls return null instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;

namespace ATM
{
	[ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.Single)]
	public class AlibabaProxyServer : IAlibabaProxy
	{
		/// <summary>
		/// Shared by all callers because of InstanceContextMode.Single; Done empties it, after
		/// which earlier IDs resolve to nothing.
		/// </summary>
		private Dictionary<Guid, IAlibabaObject> objects = new Dictionary<Guid, IAlibabaObject>();

		public virtual IAlibabaObject CreateMandant()
		{
			IAlibabaObject mandant = new AlibabaMandant();
			PrepareObject(mandant);
			return mandant;
		}

		public virtual bool Init(out string message)
		{
			message = null;
			try
			{
                AlibabaMandant.InitFibuNT();
			}
			catch (Exception ex)
			{
				message = ex.Message;
				return false;
			}

			return true;
		}

		public virtual void Done()
		{
            objects.Clear();
		}

		public virtual string ObjectName(IAlibabaObject obj)
		{
			IAlibabaObject original = GetOriginalObject(obj.ID);
			if (original != null)
			{
				return original.ObjectName;
			}
			return null;
		}

		public virtual object GetProperty(IAlibabaObject obj, string property)
		{
			IAlibabaObject original = GetOriginalObject(obj.ID);
			if (original != null)
			{
				return original.GetProperty(property);
			}
			return null;
		}

		public virtual object SetProperty(IAlibabaObject obj, string property, object value)
		{
			IAlibabaObject original = GetOriginalObject(obj.ID);
			if (original != null)
			{
				return original.SetProperty(property, value);
			}
			return null;
		}

		public virtual object InvokeMethod(IAlibabaObject obj, string method, object[] args)
		{
			// Arguments that are wrapper objects are replaced by the Obj value of their registered
			// original; a single unknown ID aborts the whole call with null.
			if ((args != null) && (args.Length > 0))
			{
				bool replaceArgs = false;
				ArrayList list = new ArrayList(args.Length);
				foreach (object arg in args)
				{
					IAlibabaObject o = arg as IAlibabaObject;
					if (o != null)
					{
						replaceArgs = true;
						IAlibabaObject original = GetOriginalObject(o.ID);
						if (original == null)
						{
							return null;
						}
						list.Add(original.Obj);
					}
					else
					{
						list.Add(arg);
					}
				}
				if (replaceArgs)
				{
					args = list.ToArray();
				}
			}
			IAlibabaObject originalObject = GetOriginalObject(obj.ID);
			if (originalObject != null)
			{
				object result = originalObject.InvokeMethod(method, args);
				// Remote-by-reference results are wrapped in a new AlibabaObject and registered,
				// so the client can refer to them by ID later; plain values pass through
				// unchanged.
				if (result is MarshalByRefObject)
				{
					AlibabaObject res = new AlibabaObject(result);
					PrepareObject(res);
					return res;
				}
				else
				{
					return result;
				}
			}
			return null;
		}

		private void PrepareObject(IAlibabaObject obj)
		{
			// Registering an ID a second time is ignored, so the first instance is kept.
			if (!objects.ContainsKey(obj.ID))
			{
				objects.Add(obj.ID, obj);
			}
		}

		private IAlibabaObject GetOriginalObject(Guid id)
		{
			if (objects.ContainsKey(id))
			{
				return objects[id];
			}
			return null;
		}

	}

}
