/*
 * Carries the reply to a DocxRedlineChangeListRequest: the path of the written change list, the
 * changed page indices, and optional paths for clause data and token provenance. It is a
 * data-contract record over ResponseBase. It is built either from the originating request or, when
 * Newtonsoft.Json deserializes it, from a request id and context id. After either constructor, the
 * required members must still be set in an initializer. Text output, hashing, equality and copying
 * each run the ResponseBase step first, then handle the four properties in declaration order.
 */
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace Lornetec.CompareRunner.Messages
{

    [Serializable]
    [DataContract]
    public record DocxRedlineChangeListResponse : ResponseBase
    {
        /// <summary>
        /// Newtonsoft.Json calls this with the requestId and requestContextId values read from
        /// JSON, then fills the remaining properties.
        /// </summary>
        [JsonConstructor]
        public DocxRedlineChangeListResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
        {
        }

        /// <summary>
        /// Hands the originating request to ResponseBase; ChangeListPath and ChangedPageIndices
        /// still have to be set in an initializer.
        /// </summary>
        public DocxRedlineChangeListResponse(DocxRedlineChangeListRequest request) : base(request)
        {
        }

        [DataMember]
        public required FilePath ChangeListPath { get; init; }
        [DataMember]
        public required IReadOnlyList<int> ChangedPageIndices { get; init; }
        /// <summary>
        /// Null when no clause data is reported; null here adds 0 to the hash and equals only
        /// another null.
        /// </summary>
        [DataMember]
        public FilePath? ClausesPath { get; init; }

        [DataMember]
        public FilePath? TokenProvenancePath { get; init; }

        protected override Type EqualityContract => typeof(DocxRedlineChangeListResponse);

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DocxRedlineChangeListResponse");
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
            builder.Append("ChangeListPath = ");
            builder.Append((object?)ChangeListPath);
            builder.Append(", ChangedPageIndices = ");
            // Append(object) prints the list's ToString, which for a List<int> or an array is the
            // type name rather than the page numbers.
            builder.Append(ChangedPageIndices);
            builder.Append(", ClausesPath = ");
            builder.Append((object?)ClausesPath);
            builder.Append(", TokenProvenancePath = ");
            builder.Append((object?)TokenProvenancePath);
            return true;
        }

        public override int GetHashCode()
        {
            // Same fold as the request types, with multiplier -1521134295; the page list hashes by
            // its own GetHashCode.
            return ((((base.GetHashCode() * -1521134295) + EqualityComparer<FilePath>.Default.GetHashCode(ChangeListPath)) * -1521134295 + EqualityComparer<IReadOnlyList<int>>.Default.GetHashCode(ChangedPageIndices)) * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(ClausesPath)) * -1521134295 + EqualityComparer<FilePath?>.Default.GetHashCode(TokenProvenancePath);
        }

        public virtual bool Equals(DocxRedlineChangeListResponse? other)
        {
            // The page list is compared with its own Equals, which for a List<int> or an array is
            // reference identity. So two responses listing pages 1 and 3 in separate lists are not
            // equal.
            return ((object)this == other || (base.Equals(other) && EqualityComparer<FilePath>.Default.Equals(ChangeListPath, other.ChangeListPath) && EqualityComparer<IReadOnlyList<int>>.Default.Equals(ChangedPageIndices, other.ChangedPageIndices) && EqualityComparer<FilePath?>.Default.Equals(ClausesPath, other.ClausesPath) && EqualityComparer<FilePath?>.Default.Equals(TokenProvenancePath, other.TokenProvenancePath)));
        }

        /// <summary>
        /// Backs with expressions by assigning every property; the clone points at the same page
        /// list instance as the original.
        /// </summary>
        [SetsRequiredMembers]
        protected DocxRedlineChangeListResponse(DocxRedlineChangeListResponse original) : base(original)
        {
            ChangeListPath = original.ChangeListPath;
            ChangedPageIndices = original.ChangedPageIndices;
            ClausesPath = original.ClausesPath;
            TokenProvenancePath = original.TokenProvenancePath;
        }
    }
}
