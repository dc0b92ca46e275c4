using System.Collections;
using Lornetec.Docx.Format.Ids;

namespace Lornetec.Docx.Compare.State;

/// <summary>
/// Note, any notes in either <see cref="MatchingReferences"/>, <see cref="DeletedReferences"/>, or
/// <see cref="InsertedReferences"/> We assume that they are all references in the main document part, and so they
/// belong in the main note part
/// </summary>
internal class NotesState<T> where T : IRelationshipId
{
    /// <summary>
    /// True if we have for sure identified two note references as the same. Can contain duplicates if the user
    /// has used a particular note reference multiple times in the same document.
    /// </summary>
    public UniqueList<(T Left, T Right)> MatchingReferences { get; } = new();

    /// <summary>
    /// Contains the note references where the user has deleted a note, or the note text. Can contain duplicates
    /// if the user has used a particular note reference multiple times in the same document.  
    /// </summary>
    public UniqueList<T> DeletedReferences { get; } = new();

    /// <summary>
    /// Contains the note references where the user has inserted a note, or the note is text. Can contain
    /// duplicates if the user has used a particular note reference multiple times in the same document.  
    /// </summary>
    public UniqueList<T> InsertedReferences { get; } = new();

    /// <summary>
    /// A list that ensures that each value is unique and does not contain any duplicates.
    /// </summary>
    internal sealed class UniqueList<TItem> : ICollection<TItem>
    {
        /// <summary>
        /// The set gives fast duplicate checks, while the list keeps the order in which items were
        /// first added.
        /// </summary>
        private readonly HashSet<TItem> _set = [];
        private readonly List<TItem> _list = [];

        public int Count => _list.Count;

        public bool IsReadOnly => false;

        public void Add(TItem item)
        {
            // Adding an item that is already present does nothing, which keeps the set and the
            // list in step.
            if (_set.Add(item))
                _list.Add(item);
        }

        public void Clear()
        {
            _set.Clear();
            _list.Clear();
        }

        public bool Contains(TItem item)
        {
            return _set.Contains(item);
        }

        public void CopyTo(TItem[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public bool Remove(TItem item)
        {
            // The linear list removal runs only when the set confirms the item is present.
            if (!_set.Remove(item))
                return false;

            return _list.Remove(item);
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
