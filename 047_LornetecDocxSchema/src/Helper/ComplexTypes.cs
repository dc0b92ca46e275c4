using System.Collections.Generic;
using Lornetec.Xml;

namespace Lornetec.Docx.Schema.Helper
{
	/// <summary>
	/// The complex types of one embedded schema file, as the schema set looks them up: the
	/// schema's namespace, the element-name to type map and the ordered children of each type.
	/// </summary>
	internal sealed class ComplexTypes
	{
		public ComplexTypes(string fileName, DocxSchemaSet schemaSet)
		{
			Definition = new DocxSchemaDefinition(fileName, schemaSet);
		}

		public DocxSchemaDefinition Definition { get; }

		public XNamespace Namespace => Definition.TargetNamespace;

		public Dictionary<XName, List<ComplexTypeReference>> ElementDefinitions => Definition.ElementTypes;

		public IDictionary<ComplexTypeReference, Dictionary<XName, OrderedXsdElement>> OrderedChildren => Definition.ComplexTypeElements;
	}
}
