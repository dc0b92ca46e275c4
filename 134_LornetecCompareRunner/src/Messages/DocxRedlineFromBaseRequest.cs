/*
 * Describes a request, bound to a ContextId, to produce a redline from a base DOCX file using the
 * given RedlineSettings. Both properties are required and must be set in an object initializer.
 * Because the record is sealed, Equals is not virtual and the copy constructor used by with
 * expressions is private. As in the other request types, text output, hashing and equality run the
 * RequestBase step first and then the two local properties.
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
    public sealed record DocxRedlineFromBaseRequest : RequestBase
    {
        public DocxRedlineFromBaseRequest(ContextId ContextId) : base(ContextId)
        {
        }

        /// <summary>
        /// Reports this sealed type as the equality contract, so other RequestBase records holding
        /// the same values are told apart.
        /// </summary>
        protected override Type EqualityContract => typeof(DocxRedlineFromBaseRequest);

        [DataMember]
        public required FilePath DocxRedlineBase { get; init; }

        [DataMember]
        public required RedlineSettings RedlineSettings { get; init; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DocxRedlineFromBaseRequest");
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
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            // The output reads DocxRedlineFromBaseRequest { <base members>, DocxRedlineBase =
            // <path>, RedlineSettings = <settings> }.
            builder.Append("DocxRedlineBase = ");
            builder.Append((object?)DocxRedlineBase);
            builder.Append(", RedlineSettings = ");
            builder.Append(RedlineSettings);
            return true;
        }

        public override int GetHashCode()
        {
            // Fold h = h * -1521134295 + fieldHash over the base hash, DocxRedlineBase, then
            // RedlineSettings; it wraps on overflow when unchecked.
            return (((base.GetHashCode() * -1521134295) + EqualityComparer<FilePath>.Default.GetHashCode(DocxRedlineBase)) * -1521134295) + EqualityComparer<RedlineSettings>.Default.GetHashCode(RedlineSettings);
        }

        public bool Equals(DocxRedlineFromBaseRequest? other)
        {
            // Not virtual, since no type can derive from this sealed record; reference identity
            // short-circuits before the field checks.
            return ((object)this == other || (base.Equals(other) && EqualityComparer<FilePath>.Default.Equals(DocxRedlineBase, other!.DocxRedlineBase) && EqualityComparer<RedlineSettings>.Default.Equals(RedlineSettings, other.RedlineSettings)));
        }

        /// <summary>
        /// Private because the record is sealed; only with expressions reach it. Both required
        /// properties are assigned, which justifies [SetsRequiredMembers].
        /// </summary>
        [SetsRequiredMembers]
        private DocxRedlineFromBaseRequest(DocxRedlineFromBaseRequest original) : base(original)
        {
            DocxRedlineBase = original.DocxRedlineBase;
            RedlineSettings = original.RedlineSettings;
        }
        /// <summary>
        /// Yields only ContextId; the path and settings are read through their properties.
        /// </summary>
        public void Deconstruct(out ContextId ContextId)
        {
            ContextId = base.ContextId;
        }
    }
}
