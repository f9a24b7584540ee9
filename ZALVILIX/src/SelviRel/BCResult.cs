using System;
using System.Collections.Generic;

namespace SelviRel
{
	public interface IBCResult
	{
		bool CommandOK { get; set; }
	}

	public interface IBCResponse : IBCResult
	{
		string Details { get; set; }
		List<IBCContentFile> ResponseContent { get; }
	}

	/// <summary>
	/// One file sent to or fetched from a bank connection: its id, name and text.
	/// </summary>
	public interface IBCContentFile
	{
		string ID { get; set; }
		string Name { get; set; }
		string Content { get; set; }
	}

	public class BCResult : IBCResult
	{
		public bool CommandOK { get; set; }
	}

	public class BCResponse : BCResult, IBCResponse
	{
		public string Details { get; set; }
		public List<IBCContentFile> ResponseContent { get; } = new List<IBCContentFile>();
	}

	public class BCContentFile : IBCContentFile
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public string Content { get; set; }
	}

	public class BCRequest : IBCRequest
	{
		public DateTime DateFrom { get; set; }
		public DateTime DateUntil { get; set; }
		public List<Type> Managers { get; set; } = new List<Type>();
		public List<IBCContentFile> RequestContent { get; set; } = new List<IBCContentFile>();
	}
}
