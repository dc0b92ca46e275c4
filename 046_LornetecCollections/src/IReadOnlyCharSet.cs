using System.Collections.Generic;
using JetBrains.Annotations;

namespace Lornetec.Collections
{
    /// <summary>
    /// Read-only character set. ToArray returns the members in order, and Count comes from
    /// IReadOnlyCollection.
    /// </summary>
    [PublicAPI]
    public interface IReadOnlyCharSet
        : IReadOnlyCollection<char>
    {
        /// <summary>
        /// Determines whether a given character is in the set.
        /// </summary>
        bool Contains(char c);

        bool IsEmpty { get; }

        /// <summary>
        /// Returns the contents of the set as an ordered array.
        /// </summary>
        char[] ToArray();

        bool SetEquals(IEnumerable<char> other);
    }
}
