using System.Collections.Generic;

namespace Lornetec.Compare.Common
{
    /// <summary>
    /// Public API for <see cref="CharSet"/>.
    /// </summary>
    public interface IReadOnlyCharSet : IReadOnlyCollection<char>
    {
        // IEnumerable also inherited

        bool Contains(char c);
        /// <summary>
        /// Read-only view of the set; callers holding this interface cannot add or remove members.
        /// </summary>
        bool IsEmpty { get; }
        char[] ToArray();
        /// <summary>
        /// True when both hold the same chars regardless of order or duplicates in the argument.
        /// </summary>
        bool SetEquals(IEnumerable<char> other);
    }
}
