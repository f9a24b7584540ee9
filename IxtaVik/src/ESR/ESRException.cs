using System;

namespace IxtaVik.ESR
{
	/// <summary>A payment slip number or record that can not be read, with the error to report.</summary>
	public class ESRException : Exception
	{
		public ESRException(TzCommandError commandError, string message) : base(message)
		{
			CommandError = commandError;
		}

		public TzCommandError CommandError { get; private set; }
	}
}
