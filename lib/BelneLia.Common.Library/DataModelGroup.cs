using System.Xml.Linq;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// A datum group of the data model (a node's or stream's datum collection).
	/// </summary>
	public class DataModelGroup
	{
		internal DataModelGroup(XElement element)
		{
			Id = (string)element.Attribute("id");
			Prompt = (string)element.Attribute("prompt") ?? Id;
			Description = (string)element.Attribute("description") ?? Prompt;
		}

		public string Id { get; private set; }

		public string Prompt { get; private set; }

		public string Description { get; private set; }
	}
}
