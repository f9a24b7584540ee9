/*
 * Base wrapper that reaches fields and methods of an underlying object by name. Each access goes
 * to the proxy when one is set; otherwise it uses reflection on the type captured by Init, so Init
 * must run after obj is assigned and before any call. Reflection failures other than thread aborts
 * are rethrown as a generic exception naming the member and ObjectName, with the original kept
 * inside. Wrapping another AlibabaObject copies its proxy and ID, so the new wrapper addresses the
 * same remote object.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace ATM
{
	[DataContract]
	public class AlibabaObject : IAlibabaObject
	{
		protected Type Type;
		protected object obj;
		protected IAlibabaProxy proxy;

		[DataMember]
		public Guid ID
		{
			get
			{
				return id;
			}

			private set
			{
				id = value;
			}
		}

		[DataMember]
		public virtual string ObjectName
		{
			get
			{
				return objName;
			}

			private set
			{
				objName = value;
			}
		}

		/// <summary>
		/// Each wrapper gets a fresh Guid unless the constructor copies one from a wrapped
		/// AlibabaObject or AlibabaMandant assigns the remote ID.
		/// </summary>
		protected Guid id = Guid.NewGuid();
		protected string objName = string.Empty;

		protected static object[] emptyArgs = new object[] { };

		public object Obj
		{
			get
			{
				return obj;
			}

			private set
			{
				obj = value;
			}
		}

		protected AlibabaObject() { }

		public AlibabaObject( object _obj )
		{
			obj = _obj;

			// Init must follow the assignment because it reads obj.GetType(); a null obj makes it
			// throw NullReferenceException.
			Init();

			if ( obj is AlibabaObject )
			{
				proxy = ( obj as AlibabaObject ).proxy;
				ID = ( obj as AlibabaObject ).ID;
			}
		}

		protected void Init()
		{
			Type = obj.GetType();
		}

		public virtual object GetProperty( string property )
		{
			if ( proxy != null ) return proxy.GetProperty( this, property );
			
			try
			{
				// DeclaredOnly limits lookup to members declared on the runtime type itself, and
				// NonPublic admits non-public ones as well.
				return Type.InvokeMember( property,
					BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.GetProperty,
					null, obj, new object[] { } );
			}
			catch ( System.Threading.ThreadAbortException ) { throw; }
			catch ( Exception _error )
			{
				throw new Exception( "Can not get property " + property + " of object " + ObjectName, _error );
			}
		}

		public virtual object SetProperty( string property, object value )
		{
			if ( proxy != null ) return proxy.SetProperty( this, property, value );

			try
			{
				return Type.InvokeMember( property,
					BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.SetProperty,
					null, obj, new object[] { value } );
			}
			catch ( System.Threading.ThreadAbortException ) { throw; }
			catch ( Exception _error )
			{
				throw new Exception( "Can not set property " + property + " of object " + ObjectName, _error );
			}
		}

		public virtual object InvokeMethod( string method, object[] args )
		{
			if ( proxy != null ) return proxy.InvokeMethod( this, method, args );

			try
			{
				return Type.InvokeMember( method,
					BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.InvokeMethod,
					null, obj, args );
			}
			catch ( System.Threading.ThreadAbortException ) { throw; }
			catch ( Exception _error )
			{
				throw new Exception( "Can not get method " + method + " of object " + ObjectName, _error );
			}
		}

		public virtual object InvokeMethod( string method )
		{
			// Passes one shared static empty array instead of allocating a new one per call.
			return InvokeMethod( method, emptyArgs );
		}

		public void SetProxy( IAlibabaProxy proxy )
		{
			this.proxy = proxy;
		}
	}
}
