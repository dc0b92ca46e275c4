using Lornetec.Docx.Common.Utilities;
using Lornetec.Docx.Format.Ids;

namespace Lornetec.Docx.Compare.State;

/// <summary>
/// This class manages the generation of relation ids for headers and footers.
/// The prefix represents the first part of the id and the initial value represents the integer portion of the id.  The integer is incremented within this class.  For example, with formats, the ".../comments" content type is represented by the prefix of "rId" and the unique value "1".  If the next value is required, the GetNextId method is called and would equal "rId2".
/// </summary>
internal sealed class RelationshipIdManager<T> where T : IRelationshipId
{
    /// <summary>
    /// Wraps a StringIdManager and converts between its string ids and the typed T ids.
    /// </summary>
    private readonly Func<string, T> _idFactory;
    private readonly StringIdManager m_IdManager;

    public RelationshipIdManager(Func<string, T> idFactory, string prefix = "", StringIdFormat format = StringIdFormat.Standard)
    {
        _idFactory = idFactory;
        m_IdManager = new StringIdManager(prefix, format);
    }

    /// <summary>
    /// Returns the next relationship id.
    /// </summary>
    public T GetNextId() => _idFactory(m_IdManager.GetNextId());

    /// <summary>
    /// Adds an unmanaged relationship id to the current register of ids
    /// </summary>
    /// <param name="id"></param>
    public void Add(T id)
    {
        m_IdManager.Add(id.Id);
    }

    /// <summary>
    /// Checks if the id is contained
    /// </summary>
    public bool Contains(T id)
    {
        return m_IdManager.Contains(id.Id);
    }

    /// <summary>
    /// Adds unmanaged relationship ids to the current register of ids
    /// </summary>
    /// <param name="ids"></param>
    public void AddRange(IEnumerable<T> ids)
    {
        foreach (var id in ids)
        {
            Add(id);
        }
    }

    /// <summary>
    /// Registers an ordered list of ids, which are guaranteed to be unique.
    ///
    /// The indices in the returned list correspond 1-1 to the indices in the argument. The only difference is that ids
    /// which exist prior to registering new ids are remapped (e.g. `["rId1","rId4"]` to `["rId2","rId3"]`, or
    /// `["rId2","rId1","rId1","rId3"]` to `["rId2","rId1","rId4","rId3"]`.).
    ///
    /// The dictionary, meanwhile, contains a mapping from id to the id which _replaced_ it. For example, if the input
    /// is `["rId1","rId4"]`, then the output dictionary of `{rId1: rId2}` would mean that `x["rId1"] == "rId2"`. Note
    /// that `rId4` is not a key in the dictionary, though, because its equivalent new id `rId3` _replaced_ the
    /// currently existing `rId3`.
    ///
    /// Note that shuffling/swapping, e.g. `["rId2","rId1"]` to `["rId1","rId2"]`, is not supported by this method and
    /// cannot be indicated by the dictionary.
    /// </summary>
    public (IReadOnlyList<T>, IReadOnlyDictionary<T, T>) RegisterAll(IReadOnlyList<T> ids)
    {
        // Ids already registered must be checked before the new ones are added. Otherwise every
        // input id would count as existing and be remapped.
        var existingIds = ids.Where(Contains).ToHashSet();
        // Distinct stops a duplicated new id from being registered more than once.
        AddRange(ids.Distinct().Where(id => !existingIds.Contains(id)));

        var list = new List<T>(ids.Count);
        var dict = new Dictionary<T, T>();
        var seenIds = new HashSet<T>();

        foreach (var id in ids)
        {
            // The first occurrence of a new id keeps its value. Later copies, and ids that were
            // already registered, get fresh ids.
            var isDup = !seenIds.Add(id);
            if (isDup || existingIds.Contains(id))
            {
                // GetNextId is expected to skip ids registered above, so a replacement never
                // repeats an input id.
                var newId = GetNextId();
                list.Add(newId);

                // If we already saw this id (i.e. it's a duplicate), then we don't want to out `out` it because it will
                // only reference the first duplicated element that existed, so it wouldn't make sense.
                if (!isDup)
                    dict[id] = newId;
            }
            else
            {
                list.Add(id);
            }
        }

        return (list, dict);
    }

    /// <summary>
    /// Updates an id if needed as determined by Contains. Otherwise, returns the same id.
    /// </summary>
    public T UpdateIdIfNeeded(T id)
    {
        // An id that is already taken is replaced without registering the original. Returning
        // GetNextId relies on that call reserving the new id itself.
        if (Contains(id))
            return GetNextId();

        Add(id);
        return id;
    }
}
