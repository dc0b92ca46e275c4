/*
 * Describes a request, bound to a ContextId, to find the changed pages of a redline DOCX file
 * under given RedlineSettings. Both the file path and the settings are required, so a caller must
 * set them in an object initializer after the public constructor. Because the record is not
 * sealed, it keeps a virtual Equals and a protected copy constructor, so derived records can
 * extend equality and cloning. Each member runs the RequestBase step before handling its own two
 * properties.
 */
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Lornetec.CompareRunner.Messages
{
    [Serializable]
    [DataContract]
    public record DocxRedlineChangedPagesRequest : RequestBase
    {
        /// <summary>
        /// Only binds the context; RedlineFilePath and RedlineSettings come from the initializer.
        /// </summary>
        public DocxRedlineChangedPagesRequest(ContextId ContextId) : base(ContextId)
        {
        }

        protected override Type EqualityContract => typeof(DocxRedlineChangedPagesRequest);

        [DataMember]
        public required FilePath RedlineFilePath { get; init; }

        [DataMember]
        public required RedlineSettings RedlineSettings { get; init; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DocxRedlineChangedPagesRequest");
            stringBuilder.Append(" { ");
            if (PrintMembers(stringBuilder))
            {
                stringBuilder.Append(' ');
            }
            stringBuilder.Append('}');
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Produces ", RedlineFilePath = &lt;path&gt;, RedlineSettings = &lt;settings&gt;" after
        /// any base members, with the comma only when the base wrote something.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("RedlineFilePath = ");
            builder.Append((object?)RedlineFilePath);
            builder.Append(", RedlineSettings = ");
            builder.Append(RedlineSettings);
            return true;
        }

        public override int GetHashCode()
        {
            // Two-field form of the fold h = h * -1521134295 + fieldHash, starting from the
            // RequestBase hash.
            return (((base.GetHashCode() * -1521134295) + EqualityComparer<FilePath>.Default.GetHashCode(RedlineFilePath)) * -1521134295) + EqualityComparer<RedlineSettings>.Default.GetHashCode(RedlineSettings);
        }

        public virtual bool Equals(DocxRedlineChangedPagesRequest? other)
        {
            // base.Equals runs first, so differing RequestBase state fails before the path is
            // compared. RedlineSettings matches by whatever that type's Equals defines.
            return ((object)this == other || (base.Equals(other) && EqualityComparer<FilePath>.Default.Equals(RedlineFilePath, other!.RedlineFilePath) && EqualityComparer<RedlineSettings>.Default.Equals(RedlineSettings, other.RedlineSettings)));
        }

        /// <summary>
        /// Backs with expressions; [SetsRequiredMembers] applies because both required properties
        /// are assigned here.
        /// </summary>
        [SetsRequiredMembers]
        protected DocxRedlineChangedPagesRequest(DocxRedlineChangedPagesRequest original) : base(original)
        {
            RedlineFilePath = original.RedlineFilePath;
            RedlineSettings = original.RedlineSettings;
        }
        public void Deconstruct(out ContextId ContextId)
        {
            ContextId = base.ContextId;
        }
    }
}
