/*
 * Holds a clause list and a token-info lookup keyed by string id as one immutable value with value
 * equality, hashing, a text form, a copy helper and deconstruction. Both fields are set only by a
 * constructor or an init accessor. Equality and hashing compare the two collections with the
 * default comparer, so ordinary lists and dictionaries match by reference, not by contents.
 */
namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction
{
    public sealed class DepartureExtractionContext : System.IEquatable<DepartureExtractionContext>
    {
        private readonly System.Collections.Generic.IReadOnlyList<Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedClauseInfo> extendedClauses;
        private readonly System.Collections.Generic.IReadOnlyDictionary<string, Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedTokenInfo> tokenInfosById;

        /// <summary>
        /// Stores the arguments as given, with no null checks; a null collection is kept and later
        /// prints as nothing in ToString.
        /// </summary>
        public DepartureExtractionContext(System.Collections.Generic.IReadOnlyList<Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedClauseInfo> ExtendedClauses, System.Collections.Generic.IReadOnlyDictionary<string, Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedTokenInfo> TokenInfosById)
        {
            extendedClauses = ExtendedClauses;
            tokenInfosById = TokenInfosById;
        }

        /// <summary>
        /// Copies the two references, so the copy and the original share the same list and
        /// dictionary instances.
        /// </summary>
        private DepartureExtractionContext(DepartureExtractionContext original)
        {
            extendedClauses = original.extendedClauses;
            tokenInfosById = original.tokenInfosById;
        }

        /// <summary>
        /// Is compared in Equals and mixed into the hash; the class is sealed, so this is always
        /// the same type.
        /// </summary>
        private System.Type EqualityContract
        {
            get { return typeof(DepartureExtractionContext); }
        }

        public System.Collections.Generic.IReadOnlyList<Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedClauseInfo> ExtendedClauses
        {
            get { return extendedClauses; }
            init { extendedClauses = value; }
        }

        public System.Collections.Generic.IReadOnlyDictionary<string, Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedTokenInfo> TokenInfosById
        {
            get { return tokenInfosById; }
            init { tokenInfosById = value; }
        }

        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("DepartureExtractionContext");
            builder.Append(" { ");
            // PrintMembers always returns true, so the output looks like
            // "DepartureExtractionContext { ExtendedClauses = ..., TokenInfosById = ... }".
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private bool PrintMembers(System.Text.StringBuilder builder)
        {
            // Throws InsufficientExecutionStackException when the stack is nearly exhausted, which
            // stops deeply nested printing before a stack overflow.
            System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
            builder.Append("ExtendedClauses = ");
            // Appends the collection's own ToString text, which for typical collections is a type
            // name rather than the elements.
            builder.Append(ExtendedClauses);
            builder.Append(", TokenInfosById = ");
            builder.Append(TokenInfosById);
            return true;
        }

        public static bool operator !=(Lornetec.Docx.ChangeList.DeparturesTable.Extraction.DepartureExtractionContext left, Lornetec.Docx.ChangeList.DeparturesTable.Extraction.DepartureExtractionContext right)
        {
            return !(left == right);
        }

        public static bool operator ==(Lornetec.Docx.ChangeList.DeparturesTable.Extraction.DepartureExtractionContext left, Lornetec.Docx.ChangeList.DeparturesTable.Extraction.DepartureExtractionContext right)
        {
            // Two nulls are equal through ReferenceEquals; a null left side with a non-null right
            // side gives false.
            return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
        }

        public override int GetHashCode()
        {
            // Combines three hashes as (type * -1521134295 + list) * -1521134295 + dictionary; the
            // default comparer gives 0 for a null collection.
            return (System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295
                    + System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedClauseInfo>>.Default.GetHashCode(extendedClauses)) * -1521134295
                   + System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyDictionary<string, Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedTokenInfo>>.Default.GetHashCode(tokenInfosById);
        }

        public override bool Equals(object obj)
        {
            // An object of any other type becomes null through the cast, so the result is false.
            return Equals(obj as DepartureExtractionContext);
        }

        public bool Equals(Lornetec.Docx.ChangeList.DeparturesTable.Extraction.DepartureExtractionContext other)
        {
            return ReferenceEquals(this, other)
                   || (other is not null
                       && EqualityContract == other.EqualityContract
                       && System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyList<Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedClauseInfo>>.Default.Equals(extendedClauses, other.extendedClauses)
                       && System.Collections.Generic.EqualityComparer<System.Collections.Generic.IReadOnlyDictionary<string, Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedTokenInfo>>.Default.Equals(tokenInfosById, other.tokenInfosById));
        }

        /// <summary>
        /// The new instance shares both collections with this one, so it compares equal to it.
        /// </summary>
        public DepartureExtractionContext With()
        {
            return new DepartureExtractionContext(this);
        }

        /// <summary>
        /// Allows positional unpacking such as var (clauses, tokens) = context.
        /// </summary>
        public void Deconstruct(out System.Collections.Generic.IReadOnlyList<Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedClauseInfo> ExtendedClauses, out System.Collections.Generic.IReadOnlyDictionary<string, Lornetec.Docx.ChangeList.DeparturesTable.Models.ExtendedTokenInfo> TokenInfosById)
        {
            ExtendedClauses = this.ExtendedClauses;
            TokenInfosById = this.TokenInfosById;
        }
    }
}
