using System.Globalization;

namespace Lornetec.Docx.Common.Utilities;

/// <summary>
/// Hands out string ids made of a fixed prefix and a counter, skipping every id already registered.
/// With <see cref="StringIdFormat.Standard"/> the counter is written in decimal ("rId1", "rId2", ...);
/// with <see cref="StringIdFormat.Hexadecimal"/> as eight upper-case hex digits ("0000001A"), the form
/// of w14:paraId and w:nsid values, which are then compared without regard to case.
/// </summary>
public class StringIdManager
{
    private readonly string _prefix;
    private readonly StringIdFormat _format;
    private readonly HashSet<string> _ids;
    private long _counter;

    public StringIdManager(string prefix = "", StringIdFormat format = StringIdFormat.Standard)
    {
        _prefix = prefix;
        _format = format;
        _ids = new HashSet<string>(format == StringIdFormat.Hexadecimal ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
    }

    /// <summary>
    /// Returns the first id after the last one handed out that is not registered yet, and registers it.
    /// </summary>
    public string GetNextId()
    {
        string id;
        do
        {
            _counter++;
            id = _prefix + (_format == StringIdFormat.Hexadecimal
                ? _counter.ToString("X8", CultureInfo.InvariantCulture)
                : _counter.ToString(CultureInfo.InvariantCulture));
        }
        while (_ids.Contains(id));

        _ids.Add(id);
        return id;
    }

    /// <summary>Registers an id that was not handed out by this manager.</summary>
    public void Add(string id) => _ids.Add(id);

    public void AddRange(IEnumerable<string> ids)
    {
        foreach (var id in ids)
        {
            Add(id);
        }
    }

    public bool Contains(string id) => _ids.Contains(id);

    /// <summary>
    /// Returns a fresh id if <paramref name="id"/> is already registered; otherwise registers and returns it.
    /// </summary>
    public string UpdateIdIfNeeded(string id)
    {
        if (Contains(id))
            return GetNextId();

        Add(id);
        return id;
    }
}
