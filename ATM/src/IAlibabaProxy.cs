/*
 * Defines the named-pipe service contract and the address shared by client and server. Every
 * operation takes its target object. The known-type list lets the serializer carry the concrete
 * wrapper classes wherever IAlibabaObject or object appears.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ATM
{
	public static class AlibabaTypes
	{
		/// <summary>
		/// Endpoint address used by the client's channel factory; the server must listen on this
		/// same URI.
		/// </summary>
		public const string URI = "net.pipe://localhost/AlibabaProxyServer";
	}

	[DataContract]
	public enum AccessType
	{
		[EnumMember]
		None = 0,
		[EnumMember]
		Fibu = 1,
		[EnumMember]
		Debi = 2,
		[EnumMember]
		Kredi = 3,
		/// <summary>
		/// These aliases share values with Fibu, Debi and Kredi; for example, atDebit equals 2.
		/// </summary>
		atReadWrite = Fibu,
		atDebit = Debi,
		atCredit = Kredi
	}
	[ServiceKnownType(typeof(AlibabaEnumerableObject))]
	[ServiceKnownType(typeof(AlibabaObject))]
	[ServiceKnownType(typeof(AlibabaAdresse))]
	[ServiceKnownType(typeof(AlibabaBank))]
	[ServiceKnownType(typeof(AlibabaBankstamm))]
	[ServiceKnownType(typeof(AlibabaBeleg))]
	[ServiceKnownType(typeof(AlibabaBuchung))]
	[ServiceKnownType(typeof(AlibabaBudget))]
	[ServiceKnownType(typeof(AlibabaKonto))]
	[ServiceKnownType(typeof(AlibabaOP))]
	[ServiceKnownType(typeof(AlibabaPK))]
	[ServiceKnownType(typeof(AlibabaSteuer))]
	[ServiceKnownType(typeof(AlibabaStruktur))]
	[ServiceKnownType(typeof(AlibabaWaehrung))]
	[ServiceKnownType(typeof(AlibabaZahlbed))]
	[ServiceKnownType(typeof(AlibabaNummernkreis))]
	[ServiceKnownType(typeof(AlibabaMandant))]
	[ServiceKnownType(typeof(AlibabaObjectEnumerator))]
	[ServiceKnownType(typeof(AccessType))]
	[ServiceContract]
	public interface IAlibabaProxy
	{
		[OperationContract]
		bool Init(out string message);

		[OperationContract]
		void Done();

		[OperationContract]
		IAlibabaObject CreateMandant();

		[OperationContract]
		string ObjectName(IAlibabaObject obj);

		[OperationContract]
		object GetProperty(IAlibabaObject obj, string property);

		[OperationContract]
		object SetProperty(IAlibabaObject obj, string property, object value);

		/// <summary>
		/// args may mix plain values and wrapper objects; results that are objects come back as
		/// registered wrappers.
		/// </summary>
		[OperationContract]
		object InvokeMethod(IAlibabaObject obj, string method, object[] args);
	}

}
