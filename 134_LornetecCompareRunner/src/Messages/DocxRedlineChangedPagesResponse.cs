/*
 * Returns the pages found for a DocxRedlineChangedPagesRequest as a collection of page numbers, on
 * top of ResponseBase. It can be built from the request it answers or, during Newtonsoft.Json
 * deserialization, from a request id and context id. Unlike the other messages here, its one
 * property has a public setter. Replacing the collection after construction therefore also changes
 * the instance's hash code and equality.
 */
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.DesktopCommunicationUtils;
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
    public record DocxRedlineChangedPagesResponse : ResponseBase
    {
        /// <summary>
        /// Newtonsoft.Json calls this with the ids read from JSON and then sets ChangedPagesList.
        /// </summary>
        [JsonConstructor]
        public DocxRedlineChangedPagesResponse(string requestId, ContextId requestContextId) : base(requestId, requestContextId)
        {
        }

        public DocxRedlineChangedPagesResponse(DocxRedlineChangedPagesRequest request) : base(request)
        {
        }

        /// <summary>
        /// Any collection of ints is accepted; no order or uniqueness is enforced here.
        /// </summary>
        [DataMember]
        public required IReadOnlyCollection<int> ChangedPagesList { get; set; }

        protected override Type EqualityContract => typeof(DocxRedlineChangedPagesResponse);

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DocxRedlineChangedPagesResponse");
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
            builder.Append("ChangedPagesList = ");
            // Append(object) uses the collection's ToString, which for common collection types
            // prints the type name, not the pages.
            builder.Append(ChangedPagesList);
            return true;
        }

        public override int GetHashCode()
        {
            // A single step of the fold: the ResponseBase hash times -1521134295, plus the
            // collection's own hash code.
            return (base.GetHashCode() * -1521134295) + EqualityComparer<IReadOnlyCollection<int>>.Default.GetHashCode(ChangedPagesList);
        }

        public virtual bool Equals(DocxRedlineChangedPagesResponse? other)
        {
            // The collection is compared with its own Equals. Unless its type overrides that, only
            // the same instance matches, so two lists both holding 2 and 5 are unequal.
            return ((object)this == other) || (base.Equals(other) && EqualityComparer<IReadOnlyCollection<int>>.Default.Equals(ChangedPagesList, other.ChangedPagesList));
        }

        [SetsRequiredMembers]
        protected DocxRedlineChangedPagesResponse(DocxRedlineChangedPagesResponse original) : base(original)
        {
            ChangedPagesList = original.ChangedPagesList;
        }
    }
}
