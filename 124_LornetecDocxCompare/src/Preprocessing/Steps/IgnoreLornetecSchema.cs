using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
	/// <summary>
	/// This processing step ensures the 'dr' schema is added and ignored
	/// allows change bars to be highlighted in 3rd party clients
	/// </summary>
	internal class IgnoreLornetecSchema : IProcessingStep
	{
		public void Preprocess(DocxDocument document)
		{
		}

		public void Postprocess(DocxDocument document)
		{
			foreach (var docxPart in document.ContentParts)
			{
				if (docxPart.XRoot is not null)
				{
					var (ignoreAttribute, isCreated) = docxPart.XRoot.GetOrCreateAttribute(MC.Ignorable);

					// The Ignorable value is a list separated by spaces. The namespace is declared
					// and "dr" is appended only when it is missing, so running this twice adds
					// nothing more.
					if (!ignoreAttribute.Value.Split(' ').Contains("dr"))
					{
						docxPart.XRoot.Add(DR.GetDeclaration());
						ignoreAttribute.Value = isCreated ? "dr" : ignoreAttribute.Value + " dr";
					}
				}
			}
		}
	}
}
