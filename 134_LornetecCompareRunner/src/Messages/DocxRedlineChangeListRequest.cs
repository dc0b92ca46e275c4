/*
 * Describes a request, bound to a ContextId, for a change list built from a redline base DOCX
 * file. It carries optional RedlineSettings, an author name and two output switches. It extends
 * RequestBase as a data-contract record, so each [DataMember] property is what the data-contract
 * serializer writes. The required path must be set in an object initializer, because the public
 * constructor does not satisfy required members. Text output, hashing, equality and copying are
 * written out by hand, and each calls the RequestBase version first, so base state always takes
 * part.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;

namespace Lornetec.CompareRunner.Messages
{
    [Serializable]
    [DataContract]
    public record DocxRedlineChangeListRequest : RequestBase
    {
        /// <summary>
        /// Callers write new DocxRedlineChangeListRequest(id) { RedlineBaseFilePath = path }; the
        /// compiler rejects the call without that initializer, since RedlineBaseFilePath is
        /// required.
        /// </summary>
        public DocxRedlineChangeListRequest(ContextId ContextId) : base(ContextId)
        {
            // Runs before any object initializer, so this default holds only when the caller
            // leaves Author unset.
            Author = "Unknown Author";
        }

        /// <summary>
        /// Reports this type as the record's equality contract, so records of other RequestBase
        /// types with the same values can be told apart.
        /// </summary>
        protected override Type EqualityContract => typeof(DocxRedlineChangeListRequest);

        [DataMember]
        public required FilePath RedlineBaseFilePath { get; init; }

        [DataMember]
        public RedlineSettings? RedlineSettings { get; init; }

        [DataMember]
        public string Author { get; init; }

        [DataMember]
        public bool IgnoreRunnersInChangedPagesOutput { get; init; }

        [DataMember]
        public bool GenerateClausesData { get; init; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DocxRedlineChangeListRequest");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        protected override bool PrintMembers(StringBuilder builder)
        {
            // base.PrintMembers writes the RequestBase members first; a true result means it wrote
            // something, so a comma is added before the fields below.
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("RedlineBaseFilePath = ");
            builder.Append((object?)RedlineBaseFilePath);
            builder.Append(", RedlineSettings = ");
            builder.Append(RedlineSettings);
            builder.Append(", Author = ");
            builder.Append((object?)Author);
            builder.Append(", IgnoreRunnersInChangedPagesOutput = ");
            builder.Append(IgnoreRunnersInChangedPagesOutput.ToString());
            builder.Append(", GenerateClausesData = ");
            builder.Append(GenerateClausesData.ToString());
            // Always true, so ToString always adds a space before the closing brace.
            return true;
        }

        public override int GetHashCode()
        {
            // Folds each field into a running hash as h = h * -1521134295 + fieldHash, starting
            // from the RequestBase hash and going in declaration order. The arithmetic wraps on
            // overflow in an unchecked context, and a null RedlineSettings adds 0. Keep this list
            // in step with Equals.
            return ((((((((base.GetHashCode() * -1521134295) + EqualityComparer<FilePath>.Default.GetHashCode(RedlineBaseFilePath)) * -1521134295) + EqualityComparer<RedlineSettings>.Default.GetHashCode(RedlineSettings)) * -1521134295) + EqualityComparer<string>.Default.GetHashCode(Author)) * -1521134295) + EqualityComparer<bool>.Default.GetHashCode(IgnoreRunnersInChangedPagesOutput)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(GenerateClausesData);
        }

        public virtual bool Equals(DocxRedlineChangeListRequest? other)
        {
            // Reference identity short-circuits first. Author is compared by
            // EqualityComparer<string>.Default, which is ordinal and case-sensitive, so "Unknown
            // Author" and "unknown author" differ.
            return ((object)this == other || (base.Equals(other) && EqualityComparer<FilePath>.Default.Equals(RedlineBaseFilePath, other!.RedlineBaseFilePath) && EqualityComparer<RedlineSettings>.Default.Equals(RedlineSettings, other.RedlineSettings) && EqualityComparer<string>.Default.Equals(Author, other.Author) && EqualityComparer<bool>.Default.Equals(IgnoreRunnersInChangedPagesOutput, other.IgnoreRunnersInChangedPagesOutput) && EqualityComparer<bool>.Default.Equals(GenerateClausesData, other.GenerateClausesData)));
        }

        /// <summary>
        /// Backs with expressions. [SetsRequiredMembers] lets the clone skip an initializer,
        /// because RedlineBaseFilePath is assigned here along with every other property.
        /// </summary>
        [SetsRequiredMembers]
        protected DocxRedlineChangeListRequest(DocxRedlineChangeListRequest original) : base(original)
        {
            RedlineBaseFilePath = original.RedlineBaseFilePath;
            RedlineSettings = original.RedlineSettings;
            Author = original.Author;
            IgnoreRunnersInChangedPagesOutput = original.IgnoreRunnersInChangedPagesOutput;
            GenerateClausesData = original.GenerateClausesData;
        }
        /// <summary>
        /// Exposes only ContextId, matching the single constructor parameter; the other properties
        /// are not deconstructed.
        /// </summary>
        public void Deconstruct(out ContextId ContextId)
        {
            ContextId = base.ContextId;
        }
    }
}
