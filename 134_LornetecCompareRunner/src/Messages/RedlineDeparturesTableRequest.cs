using Lornetec.Pptx.Redline;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Runtime.Serialization;
using Lornetec.Docx.Common.Settings;
using Lornetec.Json;
using Newtonsoft.Json;
using Lornetec.Docx.ChangeList.DeparturesTable;
using Lornetec.Culture;
using Lornetec.Culture.il8n;

namespace Lornetec.CompareRunner.Messages
{
	/// <summary>
	/// Asks for a departures table of clause changes to be exported from a change list and clauses
	/// file. This record is not sealed, unlike the other requests.
	/// </summary>
	[Serializable]
	[DataContract]
	public record RedlineDeparturesTableRequest : RequestBase
	{
		/// <summary>
		/// The culture is captured from the sender's current culture when the request is built, so
		/// the worker formats its output for the sender rather than for its own culture.
		/// </summary>
		public RedlineDeparturesTableRequest(
			ContextId ContextId
		) : base(ContextId)
		{
            // An object initializer or deserialised value replaces this default, because init
            // accessors run after the constructor.
            Culture = CultureManager.CurrentCulture;
		}

		/// <summary>
		/// The output format, required as input to ExportComparisonAsDocx.
		/// </summary>
		[DataMember]
		[JsonConverter(typeof(CamelCaseStringEnumConverter))]
		public required FileExtension OutputFormat { get; init; }

		/// <summary>
		/// The file name for the left file, original and changes, required as input to ExportComparisonAsDocx.
		/// </summary>
		[DataMember]
		public required FileName LeftFileDisplayName { get; set; }

		/// <summary>
		/// The file name for the right file, original and changes, required as input to ExportComparisonAsDocx.
		/// </summary>
		[DataMember]
		public required FileName RightFileDisplayName { get; set; }

		/// <summary>
		/// Redline settings required for export.
		/// </summary>
		[DataMember]
		public required RedlineSettings RedlineSettings { get; set; }

		/// <summary>
		/// The path to the input change list.
		/// </summary>
		[DataMember]
		public required FilePath ChangeListPath { get; init; }

		/// <summary>
		/// The path to the clauses.json.gz file.
		/// </summary>
		[DataMember]
		public required FilePath ClausesPath { get; init; }

		/// <summary>
		/// The path to the DOCX template in which the left and right content will be exported. Should have the title "LEFTTITLE" and "RIGHTTITLE" and the body "CONTENT"
		/// </summary>
		[DataMember]
		public FilePath DeparturesTableTemplateDocx { get; init; }

		/// <summary>
		/// Optional path to the HTML template in which the left and right content will be exported. If not passed, the Docx will be exported instead. Should have the title "LEFTTITLE" and "RIGHTTITLE" and the body "CONTENT"
		/// </summary>
		[DataMember]
		public FilePath DeparturesTableTemplateHtml { get; init; }

		/// <summary>
		/// Optional export path of the auxiliary changes report.
		/// </summary>
		[DataMember]
		public FilePath ChangesReportPath { get; init; }

		/// <summary>
		/// Optional export scope for the departures report.
		/// </summary>
		[DataMember]
		public DeparturesExportScope ExportScope { get; init; }

		/// <summary>
		/// Whether to export the full clause text.
		/// </summary>
		[DataMember]
		public bool FullClauseText { get; init; }

        /// <summary>
        /// The culture the output should use.
        /// </summary>
		[DataMember]
        public SupportedCulture Culture { get; init; }

		/// <summary>
		/// Supports deconstruction into the context alone; the other members are not part of the
		/// positional pattern.
		/// </summary>
		public void Deconstruct(out ContextId ContextId)
		{
			ContextId = base.ContextId;
		}
	}
}
