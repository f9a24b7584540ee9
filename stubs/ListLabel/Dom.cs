// Stand-in for combit List & Label 21 (see ListLabel.cs): the project object model. The stand-in does not
// read the designer's project format, so opening a project is refused.
using System.Collections.Generic;

namespace combit.ListLabel21.Dom
{
	public enum LlDomFileMode { OpenAlways }
	public enum LlDomAccessMode { ReadWrite }

	public class ObjectBase { }

	public class Filling
	{
		public string Color { get; set; }
		public string Style { get; set; }
	}

	public class ObjectRectangle : ObjectBase
	{
		public Filling Filling { get; } = new Filling();
	}

	public class ProjectList
	{
		public ProjectList(ListLabel listLabel) { }

		public List<ObjectBase> Objects { get; } = new List<ObjectBase>();

		public void Open(string fileName, LlDomFileMode fileMode, LlDomAccessMode accessMode, bool ignoreErrors)
		{
			throw new ListLabelException("The project object model is not part of this stand-in.");
		}

		public void Save() { }
		public void Close() { }
	}
}
