/*
 * Holds two XName values, UniqueId and RunIds, built in the static constructor from one shared XML
 * namespace.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.AcceptorSteps
{
	internal static class PT
	{
		private static readonly XNamespace Namespace;

		internal static readonly XName UniqueId;

		internal static readonly XName RunIds;

		static PT()
		{
			Namespace = "http://www.codeplex.com/PowerTools/2009/RevisionAccepter";
			UniqueId = Namespace + "UniqueId";
			RunIds = Namespace + "RunIds";
		}
	}
}
