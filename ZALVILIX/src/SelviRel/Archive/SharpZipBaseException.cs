using System;
using System.Runtime.Serialization;

namespace SelviRel.Archive
{
	/// <summary>
	/// SharpZipBaseException is the base exception class for SharpZipLib.
	/// All library exceptions are derived from this.
	/// </summary>
    /// <remarks>
    /// NOTE: Not all exceptions thrown will be derived from this class.
    /// A variety of other exceptions are possible for example <see cref="ArgumentNullException"></see>
    /// </remarks>
	[Serializable]
	public class SharpZipBaseException : ApplicationException
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the SharpZipBaseException class.
		/// </summary>
		public SharpZipBaseException()
		{
		}

		/// <summary>
		/// Initializes a new instance of the SharpZipBaseException class with a specified error message.
		/// </summary>
		/// <param name="message">A message describing the exception.</param>
		public SharpZipBaseException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initialise a new instance of <see cref="SharpZipBaseException"></see>.
		/// </summary>
		/// <param name="message">A message describing the exception.</param>
		/// <param name="innerException">The inner exception</param>
		public SharpZipBaseException(string message, System.Exception innerException) : base(message, innerException)
		{
		}

		/// <summary>
		/// Initialise a new instance of the <see cref="SharpZipBaseException"></see> class with serialized data.
		/// </summary>
		/// <param name="info">
		/// The <see cref="System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.
		/// </param>
		/// <param name="context">
		/// The <see cref="System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.
		/// </param>
		/// <exception name="ArgumentNullException">
		/// The <paramref name="info"/> parameter is null.
		/// </exception>
		/// <exception name="SerializationException">
		/// The class name is null or <see cref="System.Exception.HResult"/> is zero (0).
		/// </exception>
		protected SharpZipBaseException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		#endregion
	}
}
