using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ATM
{
	/// <summary>
	/// Finds the engine class behind a ProgID. Where the runtime has no COM activation (Mono), the
	/// engine is a managed class marked with that ProgID in a loaded assembly; it loads into a
	/// process of any bitness, so the pipe proxy to a 32-bit host is then not used.
	/// </summary>
	public static class AlibabaEngine
	{
		private static readonly bool hasComActivation = ProbeComActivation();

		public static bool UseProxy
		{
			get { return Environment.Is64BitProcess && hasComActivation; }
		}

		public static Type GetTypeFromProgID( string progID )
		{
			if ( hasComActivation )
				return Type.GetTypeFromProgID( progID );

			foreach ( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch ( ReflectionTypeLoadException e )
				{
					types = e.Types;
				}
				foreach ( Type type in types )
				{
					ProgIdAttribute attr = type == null ? null : (ProgIdAttribute) Attribute.GetCustomAttribute( type, typeof( ProgIdAttribute ) );
					if ( attr != null && attr.Value == progID )
						return type;
				}
			}
			return null;
		}

		private static bool ProbeComActivation()
		{
			try
			{
				Type.GetTypeFromProgID( "FibuNT.Mandant" );
				return true;
			}
			catch ( NotImplementedException )
			{
				return false;
			}
		}
	}
}
