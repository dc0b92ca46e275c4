using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard.Files;
using System.Runtime.Serialization;
using Lornetec.Json;
using Lornetec.Docx.Common.Settings;
namespace Lornetec.CompareRunner.Messages {
	/// <summary>
	/// A response sent back after performing a comparison and export of comparison results.
	/// </summary>
	[DataContract]
	[Serializable]
	public record RedlineDeparturesTableResponse : ResponseBase
	{

		/// <remarks>Initializes a new instance of the <see cref="RedlineDeparturesTableResponse"/> class.</remarks>
		/// <param name="requestId">Inherited value in some constructors.
		/// Not currently intended for use by the API caller.</param>
		/// <param name="requestContextId">Inherited value in some constructors.
		/// Not currently intended for use by the API caller.</param>
		[JsonConstructor]
		public RedlineDeparturesTableResponse(string? requestId,
			ContextId requestContextId)
			: base(requestId, requestContextId)
		{
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="RedlineDeparturesTableResponse"/> class.
		/// </summary>
		/// <param name="request">The request to which this response corresponds</param>
		public RedlineDeparturesTableResponse(RedlineDeparturesTableRequest request)
			: base(request)
		{
		}


		/// <summary>
		/// Safeguard clause departures html table, or a text string if no safeguard clauses available.
		/// </summary>
		[DataMember]
		public required FilePath DeparturesTablePath { get; init; }


        /// <summary>
        ///  The desired file type for processing/return
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(CamelCaseStringEnumConverter))]
        public required FileExtension OutputFormat { get; init; }


        /// <summary>
        /// Left file name to be displayed in the Safeguard clause departures table
        /// </summary>
        [DataMember]
        public required FileName LeftFileDisplayName { get; set; }

        /// <summary>
        /// Right file name to be displayed in the Safeguard clause departures table
        /// </summary>
        [DataMember]
        public required FileName RightFileDisplayName { get; set; }

        /// <summary>
        /// The comparison settings used to create the redline that we are extracting changes from.
        /// </summary>
        [DataMember]
        public required RedlineSettings RedlineSettings { get; set; }

        /// <summary>
        /// Path to output the change list to (if required)
        /// </summary>
        [DataMember]
        public required FilePath ChangeListPath { get; init; }

        /// <summary>
        /// Path to output the departures data to (if required) 
        /// </summary>
        [DataMember]
        public required FilePath ClausesPath { get; init; }

		/// <summary>
		/// Path to the Departures Table Template Docx File
		/// </summary>
		[DataMember]
		public FilePath? DeparturesTableTemplateDocx { get; init; }

		/// <summary>
		/// Path to the HTML Template file for generating the departures table
		/// </summary>
		[DataMember]
		public FilePath? DeparturesTableTemplateHtml { get; init; }


        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Reproduces the default record text form, for example "RedlineDeparturesTableResponse
            // { A = 1, B = 2 }", by wrapping the member list in braces.
            var sb = new StringBuilder();
            sb.Append(nameof(RedlineDeparturesTableResponse));
            sb.Append($" {{ ");
            // This type's PrintMembers always returns true, so the space before the closing brace
            // is always written.
            if (PrintMembers(sb))
                sb.Append(" ");
            sb.Append("}");
            return sb.ToString();
        }


        /// <summary>
        /// Appends the members of the current type to the provided <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="builder">The <see cref="StringBuilder"/> to which the members are appended.</param>
        /// <returns><see langword="true"/> if there are members that have been appended to the builder; otherwise, <see langword="false"/>.</returns>
        protected override bool PrintMembers(StringBuilder builder)
        {
            // Inherited members are written first. The comma follows only when the base wrote
            // something, so an empty base gives no leading separator.
            if (base.PrintMembers(builder))
                builder.Append(", ");
            // A new property has to be added here, in GetHashCode and in Equals, keeping the three
            // lists in step.
            builder.Append(nameof(DeparturesTablePath));
            builder.Append(" = ");
            builder.Append(DeparturesTablePath);
            builder.Append(", ");
            builder.Append(nameof(OutputFormat));
            builder.Append(" = ");
            // Writes the enum member name from ToString, not the camel-case form the JSON
            // converter produces.
            builder.Append(this.OutputFormat.ToString());
            builder.Append(", ");
            builder.Append(nameof(LeftFileDisplayName));
            builder.Append(" = ");
            builder.Append(LeftFileDisplayName);
            builder.Append(", ");
            builder.Append(nameof(RightFileDisplayName));
            builder.Append(" = ");
            builder.Append(RightFileDisplayName);
            builder.Append(", ");
            builder.Append(nameof(RedlineSettings));
            builder.Append(" = ");
            builder.Append(this.RedlineSettings);
            builder.Append(", ");
            builder.Append(nameof(ChangeListPath));
            builder.Append(" = ");
            builder.Append(this.ChangeListPath);
            builder.Append(", ");
            builder.Append(nameof(ClausesPath));
            builder.Append(" = ");
            builder.Append(this.ClausesPath);
            builder.Append(", ");
            builder.Append(nameof(DeparturesTableTemplateDocx));
            builder.Append(" = ");
            // The two template paths are optional; when one is null, nothing follows its " = ".
            builder.Append(DeparturesTableTemplateDocx);
            builder.Append(", ");
            builder.Append(nameof(DeparturesTableTemplateHtml));
            builder.Append(" = ");
            builder.Append(DeparturesTableTemplateHtml);
            
            // Returns true unconditionally because every property is always written.
            return true;
        }

        /// <summary>
        /// Serves as the default hash function.
        /// </summary>
        /// <returns>A hash code for the current object.</returns>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S3875:\"operator==\" should not be overloaded on reference types", Justification = "Generated code.")]
        public override int GetHashCode()
        {
            // unchecked lets the multiply-add wrap on overflow instead of throwing when the
            // project builds with overflow checking.
            unchecked
            {
                // Starts from the base hash so inherited members take part. Every member compared
                // in Equals must be folded in here too, or records that compare equal could hash
                // differently.
                var hashCode = base.GetHashCode();
                // Each step multiplies the running value by -1521134295 and adds the next member's
                // hash. For example, a running value of 1 and a member hash of 5 give -1521134290.
                hashCode = hashCode * -1521134295 + EqualityComparer<FilePath>.Default.GetHashCode(DeparturesTablePath);
                hashCode = hashCode * -1521134295 + EqualityComparer<FileExtension>.Default.GetHashCode(OutputFormat);
                hashCode = hashCode * -1521134295 + EqualityComparer<FileName>.Default.GetHashCode(LeftFileDisplayName);
                hashCode = hashCode * -1521134295 + EqualityComparer<FileName>.Default.GetHashCode(RightFileDisplayName);
                hashCode = hashCode * -1521134295 + EqualityComparer<RedlineSettings>.Default.GetHashCode(RedlineSettings);
                hashCode = hashCode * -1521134295 + EqualityComparer<FilePath>.Default.GetHashCode(ChangeListPath);
                hashCode = hashCode * -1521134295 + EqualityComparer<FilePath>.Default.GetHashCode(ClausesPath);
                // The default comparer hashes a null optional path as 0, so absent templates still
                // produce a stable hash.
                hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(DeparturesTableTemplateDocx);
                hashCode = hashCode * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(DeparturesTableTemplateHtml);
                return hashCode;
            }
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns><c>true</c> if the current object is equal to the other parameter; otherwise, <c>false</c>.</returns>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("csharpsquid", "S3875:\"operator==\" should not be overloaded on reference types", Justification = "Generated code.")]
        public virtual bool Equals(RedlineDeparturesTableResponse? other)
            => ReferenceEquals(this, other) ||
                base.Equals(other) &&
                EqualityComparer<FilePath>.Default.Equals(DeparturesTablePath, other.DeparturesTablePath) &&
                EqualityComparer<FileExtension>.Default.Equals(OutputFormat, other.OutputFormat) &&
                EqualityComparer<FileName>.Default.Equals(LeftFileDisplayName, other.LeftFileDisplayName) &&
                EqualityComparer<FileName>.Default.Equals(RightFileDisplayName, other.RightFileDisplayName) &&
                EqualityComparer<RedlineSettings>.Default.Equals(RedlineSettings, other.RedlineSettings) &&
                EqualityComparer<FilePath>.Default.Equals(ChangeListPath, other.ChangeListPath) &&
                EqualityComparer<FilePath>.Default.Equals(ClausesPath, other.ClausesPath) &&
                EqualityComparer<FilePath?>.Default.Equals(DeparturesTableTemplateDocx, other.DeparturesTableTemplateDocx) &&
                EqualityComparer<FilePath?>.Default.Equals(DeparturesTableTemplateHtml, other.DeparturesTableTemplateHtml);
    }

}
