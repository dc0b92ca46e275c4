/*
 * RelationshipId<T> is the shared base for every typed id. It stores the id string and bases
 * equality, hashing and ToString on that string alone, so two ids of the same type with equal text
 * are equal. ParaId reads paragraph ids from the w14, w15 and w16cid attributes.
 */
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.Docx.Format.Ids
{
    public class ParaId : RelationshipId<ParaId>
    {
        private ParaId(string id)
            : base(id)
        {
        }


        /// <summary>
        /// Tells nullable analysis that a non-null input always gives a non-null result.
        /// </summary>
        [return: NotNullIfNotNull(nameof(id))]
        public static ParaId? From(string? id)
        {
            if (id == null)
            {
                return null;
            }

            return new ParaId(id);
        }

        /// <summary>
        /// A null element or a missing attribute gives null through the ?. chain.
        /// </summary>
        public static ParaId FromW14(IReadOnlyXElement e)
        {
            return From(e?.Attribute(XNames.W14.paraId)?.Value);
        }
        
        public static ParaId FromW15(IReadOnlyXElement e)
        {
            return From(e?.Attribute(XNames.W15.paraId)?.Value);
        }

        public static ParaId FromW15Parent(IReadOnlyXElement e)
        {
            return From(e?.Attribute(XNames.W15.paraIdParent)?.Value);
        }

        public static ParaId FromW16Cid(IReadOnlyXElement e)
        {
            return From(e?.Attribute(XNames.W16cid.paraId)?.Value);
        }
    }

    public abstract class RelationshipId<T> : IEquatable<T>, IRelationshipId where T : IRelationshipId
    {

        public string Id { get; }


        protected RelationshipId(string id)
        {
            Id = id;
        }


        public override string ToString()
        {
            return Id;
        }


        public bool Equals(T other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // String == is ordinal and case-sensitive, so "1A" and "1a" are different ids.
            return Id == other.Id;
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An id of another type never counts as equal, even when its Id text matches.
            if (obj is T correctlyTypedObj)
            {
                return Equals(correctlyTypedObj);
            }

            return false;
        }


        public override int GetHashCode()
        {
            // The hash comes from Id alone, which keeps it consistent with Equals when ids are
            // used as dictionary keys.
            return Id.GetHashCode();
        }


        public static bool operator ==(RelationshipId<T> lhs, RelationshipId<T> rhs)
        {
            // Resolves to the static object.Equals, so two null ids compare equal and otherwise
            // the Equals override decides.
            return Equals(lhs, rhs);
        }


        public static bool operator !=(RelationshipId<T> lhs, RelationshipId<T> rhs)
        {
            return !Equals(lhs, rhs);
        }
    }
}
