/*
 * Describes a request, bound to a ContextId, to redline a revision DOCX file with the given
 * RedlineSettings. Both the revision path and the settings are required, so callers set them in an
 * object initializer after the constructor. It has the same sealed layout as
 * DocxRedlineFromBaseRequest: a non-virtual Equals and a private copy constructor for with
 * expressions. Each member handles RequestBase first and then the two local properties.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common.Settings;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages
{
    [Serializable]
    [DataContract]
    public sealed record DocxRedlineRequest : RequestBase
    {
        /// <summary>
        /// Binds only the context; DocxRevisionFilePath and RedlineSettings come from the
        /// initializer.
        /// </summary>
        public DocxRedlineRequest(ContextId ContextId) : base(ContextId)
        {
        }

        protected override Type EqualityContract => typeof(DocxRedlineRequest);

        [DataMember]
        public required FilePath DocxRevisionFilePath { get; init; }

        [DataMember]
        public required RedlineSettings RedlineSettings { get; init; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DocxRedlineRequest");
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
            // Follows any base members, with a preceding comma only when base.PrintMembers
            // reported output.
            builder.Append("DocxRevisionFilePath = ");
            builder.Append((object?)DocxRevisionFilePath);
            builder.Append(", RedlineSettings = ");
            builder.Append(RedlineSettings);
            return true;
        }

        public override int GetHashCode()
        {
            // Same two-field fold with multiplier -1521134295, seeded by the RequestBase hash.
            return (((base.GetHashCode() * -1521134295) + EqualityComparer<FilePath>.Default.GetHashCode(DocxRevisionFilePath)) * -1521134295) + EqualityComparer<RedlineSettings>.Default.GetHashCode(RedlineSettings);
        }

        public bool Equals(DocxRedlineRequest? other)
        {
            // Matches only when the RequestBase state, the revision path and the settings are all
            // equal by their own Equals.
            return ((object)this == other || (base.Equals(other) && EqualityComparer<FilePath>.Default.Equals(DocxRevisionFilePath, other!.DocxRevisionFilePath) && EqualityComparer<RedlineSettings>.Default.Equals(RedlineSettings, other.RedlineSettings)));
        }

        [SetsRequiredMembers]
        private DocxRedlineRequest(DocxRedlineRequest original) : base(original)
        {
            DocxRevisionFilePath = original.DocxRevisionFilePath;
            RedlineSettings = original.RedlineSettings;
        }
        /// <summary>
        /// Yields only ContextId, the one constructor parameter.
        /// </summary>
        public void Deconstruct(out ContextId ContextId)
        {
            ContextId = base.ContextId;
        }
    }
}
