using Lornetec.Collections;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
namespace Lornetec.Docx.Compare.Utils;

/// <summary>
///     Tracks a set of Unicode characters in <see cref="Version" />- and
///     <see cref="IReadOnlyCharSet" />-aware ways.
/// </summary>
/// <remarks>
///     New characters are generated so long as there are more to consider. The
///     characters are organized into <see cref="Type" /> keys.
/// </remarks>
internal sealed class SpecialCharacterManager : IDisposable
{
    /// <summary>
    /// One enumerator is shared by every scope, so each character is offered once per manager; a
    /// character skipped as in use is never offered again, even if it later becomes free.
    /// </summary>
    private readonly IEnumerator<char> _enumerator;

    /// <summary>
    /// Union of characters found in the documents and characters handed out by this manager; only
    /// ever grows, and is never checked against the scopes.
    /// </summary>
    private readonly CharSet _inUse;

    /// <summary>
    ///     The characters allocated to each scope.
    /// </summary>
    private readonly DefaultDictionary<Type, CharSet> _scopes;

    /// <summary>
    ///     The cached <see cref="CharSet" /> of characters that have already
    ///     been reserved for some use in the current context.
    /// </summary>
    private CharSet? _cachedInUse;

    /// <summary>
    ///     The cached <see cref="Version" /> of characters that have already
    ///     been reserved for some use in the current context.
    /// </summary>
    private int _cachedInUseVersion = -1;

    /// <summary>
    ///     Intended for sanitizing strings, as it does not check the given
    ///     documents for prior-used Unicode characters, and starts generating
    ///     characters from the very beginning of the Basic Multilingual Plane.
    /// </summary>
    public SpecialCharacterManager()
    {
        _scopes = new DefaultDictionary<Type, CharSet>();
        _inUse = new CharSet();
        _enumerator = UnicodeRange.BasicMultilingualPlane.GetEnumerator();
    }

    /// <summary>
    ///     Intended for Docx-to-Docx comparisons, as it checks the given documents
    ///     for prior-used Unicode characters, making sure to avoid clobbering
    ///     those characters.
    /// </summary>
    public SpecialCharacterManager(
        IReadOnlyDocxDocument leftDocument,
        IReadOnlyDocxDocument rightDocument
    )
    {
        _scopes = new DefaultDictionary<Type, CharSet>();
        // Characters in either document's text count as in use from the start, so placeholders
        // never collide with real content.
        _inUse = CharSet.From(
            GetAllCharactersInUse(leftDocument),
            GetAllCharactersInUse(rightDocument)
        );
        _enumerator = UnicodeRange.BasicMultilingualPlane.GetEnumerator();
    }

    /// <summary>
    ///     A counter value that increments with each change to the set of
    ///     tracked characters.
    /// </summary>
    public int Version { get; private set; }

    /// <summary>
    ///     Returns an unused character from the Unicode Basic Multilingual plane
    ///     under the scope of the given <typeparamref name="T" />.
    /// </summary>
    /// <exception cref="DocxCompareException">
    ///     If the end of the Basic Multilingual Plane is reached before an unused
    ///     character is found.
    /// </exception>
    public char GetNextSpecialCharacter<T>()
    {
        return GetNextSpecialCharacter(typeof(T));
    }

    /// <summary>
    ///     Returns an unused character from the Unicode Basic Multilingual plane
    ///     under the given scope.
    /// </summary>
    /// <exception cref="DocxCompareException">
    ///     If the end of the Basic Multilingual Plane is reached before an unused
    ///     character is found.
    /// </exception>
    public char GetNextSpecialCharacter(Type type = null)
    {
        // Resumes from where the last call stopped; a character rejected here because it is in use
        // is consumed and will not be tried again.
        while (_enumerator.MoveNext())
        {
            var result = _enumerator.Current;
            if (_inUse.Add(result))
            {
                // With a null type the character is still marked in use but belongs to no scope
                // and does not bump Version, so GetAllSpecialCharacters will not include it.
                if (type != null)
                {
                    if (!_scopes[type].Add(result))
                        throw new DocxCompareException(
                            $"Unexpected character conflict: {result} not in use but already allocated to {type.Name}"
                        );
                    // Version changes only when a scope gains a character, which is what
                    // invalidates the cached union.
                    Version++;
                }

                return result;
            }
        }

        throw new DocxCompareException("Hit the end of the Basic Multilingual Plane!");
    }

    /// <summary>
    ///     Optionally chooses a specific <typeparamref name="T" /> scope to
    ///     use for the next requested special character.
    /// </summary>
    /// <remarks>
    ///     If the specified character is available for use and not in use
    ///     under another scope, it is allowed to be used for assignment under
    ///     the requested <typeparamref name="T" /> scope.
    /// </remarks>
    /// <exception cref="DocxCompareException">
    ///     If the given character is already in use under some scope, and for a
    ///     <typeparamref name="T" /> scope.
    /// </exception>
    public char GetNextSpecialCharacter<T>(char request)
    {
        // Marks the requested character in use without advancing the shared enumerator; if the
        // enumerator later reaches it, it is skipped as in use.
        if (!_inUse.Add(request))
            throw new DocxCompareException($"Character conflict: {request} already in use!");
        if (!_scopes[typeof(T)].Add(request))
            throw new DocxCompareException(
                $"Unexpected character conflict: {request} not in use but already allocated to {typeof(T).Name}"
            );
        Version++;
        return request;
    }

    /// <summary>
    ///     Takes ownership of a special character as being allocated to a new
    ///     <typeparamref name="T" /> scope.
    /// </summary>
    /// <remarks>
    ///     This assumes that it's OK to re-take ownership of a character that's
    ///     already allocated to a previous scope, typically due to sanitization
    ///     of a document.
    /// </remarks>
    /// <exception cref="DocxCompareException">
    ///     If this is the first claim of ownership by a scope for the given
    ///     <paramref name="request" />, and a prior scope has already claimed
    ///     <paramref name="request" />.
    /// </exception>
    public char TakeOwnershipOfSpecialCharacter<T>(char request)
    {
        // A character already in use is accepted only if no scope owns it, for example one that
        // occurs in the document text; a scoped character throws instead.
        if (!_inUse.Add(request))
            foreach (var (type, reservedChars) in _scopes)
            {
                if (!reservedChars.Contains(request))
                    continue;
                throw new DocxCompareException(
                    $"Character conflict: {request} already allocated to {type.Name}"
                );
            }

        // Reached both for new characters and for in-use ones owned by no scope; the same scope
        // claiming twice throws.
        if (!_scopes[typeof(T)].Add(request))
            throw new DocxCompareException(
                $"Unexpected character conflict: duplicate allocation of " + $"{request} to {typeof(T).Name}"
            );
        Version++;
        return request;
    }

    /// <summary>
    ///     Returns the read-only set of special characters in use for the given
    ///     <typeparamref name="T" />.
    /// </summary>
    public IReadOnlyCharSet GetSpecialCharactersForType<T>()
    {
        return GetSpecialCharactersForType(typeof(T));
    }

    /// <summary>
    ///     Returns the read-only set of special characters in use for the given
    ///     <paramref name="type" />.
    /// </summary>
    public IReadOnlyCharSet GetSpecialCharactersForType(Type type)
    {
        // Asking for an unknown type creates and keeps an empty set for it in the dictionary.
        return _scopes[type];
    }

    /// <summary>
    ///     Returns all special characters currently in use, across all scopes.
    /// </summary>
    public IReadOnlyCharSet GetAllSpecialCharacters()
    {
        // Version only increases, so a matching version means no scope has changed since the union
        // was built; characters from the documents are never part of it.
        if (_cachedInUseVersion == Version && _cachedInUse != null)
            return _cachedInUse;
        var allChars = new CharSet();
        foreach (var charSet in _scopes.Values)
            allChars.UnionWith(charSet);
        _cachedInUse = allChars;
        _cachedInUseVersion = Version;
        return allChars;
    }

    /// <summary>
    ///     Returns a <see cref="CharSet" /> of all unique characters
    ///     observed in the given <see cref="DocxDocument" />.
    /// </summary>
    private static CharSet GetAllCharactersInUse(IReadOnlyDocxDocument document)
    {
        var alreadyUsed = new CharSet();
        // Includes the main part itself so that body text and related parts such as headers and
        // footnotes are both scanned; non-XML parts such as images are skipped.
        foreach (var part in document.MainDocxPart.RelatedParts.Append(document.MainDocxPart))
        {
            if (!part.IsXml)
                continue;
            foreach (var e in part.XRoot.AssertNotNull().Descendants(XNames.W.t))
                alreadyUsed.UnionWith(e.Value.TolerantNormalize());
        }

        return alreadyUsed;
    }

    /// <summary>
    ///     Disposes the manager and its private internal resources.
    /// </summary>
    public void Dispose()
    {
        _enumerator.Dispose();
    }
}
