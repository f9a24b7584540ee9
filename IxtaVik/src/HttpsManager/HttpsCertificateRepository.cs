using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace IxtaVik.HttpsManager
{
	/// <summary>
	/// An SSL certificate bound by http.sys to an address and port for an application.
	/// </summary>
	public class CertificateBinding
	{
		public CertificateBinding(string certificateHash, StoreName certificateStoreName, Guid applicationId, IPEndPoint ipPort)
			: this(certificateHash, certificateStoreName.ToString(), applicationId, ipPort)
		{
		}

		public CertificateBinding(string certificateHash, string certificateStoreName, Guid applicationId, IPEndPoint ipPort)
		{
			Thumbprint = certificateHash;
			StoreName = certificateStoreName;
			AppId = applicationId;
			IpPort = ipPort;
		}

		public string Thumbprint { get; }
		public string StoreName { get; }
		public Guid AppId { get; }
		public IPEndPoint IpPort { get; }
	}

	/// <summary>
	/// The SSL certificate bindings of http.sys (HTTP Server API, Windows only): elsewhere there are
	/// none to query, and binding is not supported.
	/// </summary>
	public class HttpsCertificateRepository
	{
		const int SslCertInfo = 1, QueryNext = 2, ErrorNoMoreItems = 259, ErrorInsufficientBuffer = 122, ErrorAlreadyExists = 183;

		static bool IsWindows { get { return Environment.OSVersion.Platform == PlatformID.Win32NT; } }

		public List<CertificateBinding> Query()
		{
			var result = new List<CertificateBinding>();
			if (!IsWindows)
				return result;
			Call(() =>
			{
				for (int token = 0; ; token++)
				{
					var query = new SslQuery { QueryDesc = QueryNext, Token = token };
					int size = 0;
					int err = HttpQueryServiceConfiguration(IntPtr.Zero, SslCertInfo, ref query, Marshal.SizeOf(query), IntPtr.Zero, 0, out size, IntPtr.Zero);
					if (err == ErrorNoMoreItems)
						return;
					if (err != ErrorInsufficientBuffer)
						throw new Win32Exception(err);
					IntPtr buffer = Marshal.AllocHGlobal(size);
					try
					{
						Check(HttpQueryServiceConfiguration(IntPtr.Zero, SslCertInfo, ref query, Marshal.SizeOf(query), buffer, size, out size, IntPtr.Zero));
						var set = (SslSet)Marshal.PtrToStructure(buffer, typeof(SslSet));
						var hash = new byte[set.HashLength];
						Marshal.Copy(set.Hash, hash, 0, hash.Length);
						result.Add(new CertificateBinding(BitConverter.ToString(hash).Replace("-", ""), set.StoreName, set.AppId, ReadEndPoint(set.IpPort)));
					}
					finally
					{
						Marshal.FreeHGlobal(buffer);
					}
				}
			});
			return result;
		}

		public void Bind(CertificateBinding binding)
		{
			if (!IsWindows)
				throw new PlatformNotSupportedException("SSL certificate bindings are kept by http.sys (Windows only).");
			var hash = new byte[binding.Thumbprint.Length / 2];
			for (int i = 0; i < hash.Length; i++)
				hash[i] = Convert.ToByte(binding.Thumbprint.Substring(i * 2, 2), 16);
			IntPtr address = WriteEndPoint(binding.IpPort);
			GCHandle pinned = GCHandle.Alloc(hash, GCHandleType.Pinned);
			try
			{
				var set = new SslSet { IpPort = address, HashLength = hash.Length, Hash = pinned.AddrOfPinnedObject(), AppId = binding.AppId, StoreName = binding.StoreName };
				Call(() =>
				{
					int err = HttpSetServiceConfiguration(IntPtr.Zero, SslCertInfo, ref set, Marshal.SizeOf(set), IntPtr.Zero);
					if (err == ErrorAlreadyExists)
					{
						Check(HttpDeleteServiceConfiguration(IntPtr.Zero, SslCertInfo, ref set, Marshal.SizeOf(set), IntPtr.Zero));
						err = HttpSetServiceConfiguration(IntPtr.Zero, SslCertInfo, ref set, Marshal.SizeOf(set), IntPtr.Zero);
					}
					Check(err);
				});
			}
			finally
			{
				pinned.Free();
				Marshal.FreeHGlobal(address);
			}
		}

		public void Delete(IPEndPoint ipPort)
		{
			if (!IsWindows)
				throw new PlatformNotSupportedException("SSL certificate bindings are kept by http.sys (Windows only).");
			IntPtr address = WriteEndPoint(ipPort);
			try
			{
				var set = new SslSet { IpPort = address };
				Call(() => Check(HttpDeleteServiceConfiguration(IntPtr.Zero, SslCertInfo, ref set, Marshal.SizeOf(set), IntPtr.Zero)));
			}
			finally
			{
				Marshal.FreeHGlobal(address);
			}
		}

		static void Call(Action action)
		{
			var version = new HttpApiVersion { Major = 1, Minor = 0 };
			Check(HttpInitialize(version, 2, IntPtr.Zero));
			try
			{
				action();
			}
			finally
			{
				HttpTerminate(2, IntPtr.Zero);
			}
		}

		static void Check(int err)
		{
			if (err != 0)
				throw new Win32Exception(err);
		}

		static IntPtr WriteEndPoint(IPEndPoint endPoint)
		{
			SocketAddress sa = endPoint.Serialize();
			IntPtr p = Marshal.AllocHGlobal(sa.Size);
			for (int i = 0; i < sa.Size; i++)
				Marshal.WriteByte(p, i, sa[i]);
			return p;
		}

		static IPEndPoint ReadEndPoint(IntPtr p)
		{
			var family = (AddressFamily)Marshal.ReadInt16(p);
			int port = (Marshal.ReadByte(p, 2) << 8) | Marshal.ReadByte(p, 3);
			var bytes = new byte[family == AddressFamily.InterNetworkV6 ? 16 : 4];
			Marshal.Copy(p + (family == AddressFamily.InterNetworkV6 ? 8 : 4), bytes, 0, bytes.Length);
			return new IPEndPoint(new IPAddress(bytes), port);
		}

		[StructLayout(LayoutKind.Sequential, Pack = 2)]
		struct HttpApiVersion
		{
			public ushort Major, Minor;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		struct SslSet
		{
			public IntPtr IpPort;
			public int HashLength;
			public IntPtr Hash;
			public Guid AppId;
			[MarshalAs(UnmanagedType.LPWStr)] public string StoreName;
			public uint CertCheckMode;
			public int RevocationFreshnessTime;
			public int RevocationUrlRetrievalTimeout;
			[MarshalAs(UnmanagedType.LPWStr)] public string CtlIdentifier;
			[MarshalAs(UnmanagedType.LPWStr)] public string CtlStoreName;
			public uint Flags;
		}

		[StructLayout(LayoutKind.Sequential)]
		struct SslQuery
		{
			public int QueryDesc;
			public IntPtr IpPort;
			public int Token;
		}

		[DllImport("httpapi.dll")]
		static extern int HttpInitialize(HttpApiVersion version, uint flags, IntPtr reserved);

		[DllImport("httpapi.dll")]
		static extern int HttpTerminate(uint flags, IntPtr reserved);

		[DllImport("httpapi.dll")]
		static extern int HttpQueryServiceConfiguration(IntPtr serviceHandle, int configId, ref SslQuery input, int inputLength, IntPtr output, int outputLength, out int returnLength, IntPtr overlapped);

		[DllImport("httpapi.dll")]
		static extern int HttpSetServiceConfiguration(IntPtr serviceHandle, int configId, ref SslSet config, int configLength, IntPtr overlapped);

		[DllImport("httpapi.dll")]
		static extern int HttpDeleteServiceConfiguration(IntPtr serviceHandle, int configId, ref SslSet config, int configLength, IntPtr overlapped);
	}
}
