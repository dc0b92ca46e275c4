using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Compare.Comparison.RunContent;

/// <summary>
/// Converts Html Model Elements to Atoms.
/// </summary>
internal class AtomConverter
{
    /// <summary>
    /// The <see cref="UniqueCharacterManager"/> instance.
    /// </summary>
    private readonly UniqueCharacterManager _characterManager;

    /// <summary>
    /// Whether to compare images.
    /// </summary>
    private readonly bool _compareImages;

    /// <summary>
    /// Constructs an Atom Converter.
    /// </summary>
    /// <param name="characterManager">A <see cref="UniqueCharacterManager"/> instance used to assign
    /// characters (a private-use unicode character) to match strings and pass that to the diff code.</param>
    /// <param name="options">Optional compare options to use.</param>
    public AtomConverter(UniqueCharacterManager characterManager, HtmlCompareOptions? options = null)
    {
        _characterManager = characterManager;
        // Without options, images are compared by tag name only.
        _compareImages = options?.CompareImages ?? false;
    }

    /// <summary>
    /// Converts the given <paramref name="runContentContainer"/> into a list of atoms.
    /// </summary>
    /// <param name="runContentContainer">The container to convert.</param>
    /// <returns>An enumerable of converted atoms.</returns>
    public IEnumerable<IAtom> ToAtoms(HtmlContainer runContentContainer) =>
        runContentContainer.Elements().OfType<IRunContent>().SelectMany(ToAtoms);

    /// <summary>
    /// Converts the given <paramref name="runContent"/> into a list of atoms.
    /// </summary>
    /// <param name="runContent">The run content to convert.</param>
    /// <returns>An enumerable of converted atoms.</returns>
    public IEnumerable<IAtom> ToAtoms(IRunContent runContent) => runContent switch
    {
        HtmlTextElement e => FromHtmlTextElement(e),
        HtmlImage e => FromHtmlImage(e),
        IIndivisibleRunContent e => FromIndivisibleRunContent(e),
        IDivisibleRunContent e => FromDivisibleRunContent(e),
        _ => throw new InvalidCaseException(runContent)
    };

    /// <summary>
    /// Converts the given <paramref name="a"/> into a list of <see cref="TextAtom"/>s.
    /// </summary>
    /// <param name="a">The <see cref="HtmlTextElement"/> to convert.</param>
    /// <returns>The atomised <paramref name="a"/>.</returns>
    private static IEnumerable<IAtom> FromHtmlTextElement(HtmlTextElement a) =>
        a.Value.Select(c => new TextAtom(c, a));

    /// <summary>
    /// Converts the given <paramref name="a"/> into an atom.
    /// </summary>
    /// <param name="a">The <see cref="IIndivisibleRunContent"/> to convert.</param>
    /// <returns>The atomised <paramref name="a"/>.</returns>
    private IEnumerable<IAtom> FromIndivisibleRunContent(IIndivisibleRunContent a)
    {
        // Keyed by tag name alone, so two indivisible elements with the same tag count as equal
        // whatever their other content.
        var encoding = _characterManager.GetSpecialCharacterFor(a.TagName);
        // The iterator runs lazily, so the character is only requested when the result is
        // enumerated.
        yield return new IndivisibleAtom(encoding, a);
    }

    /// <summary>
    /// Converts the given <paramref name="a"/> into an atom.
    /// </summary>
    /// <param name="a">The <see cref="HtmlImage"/> to convert.</param>
    /// <returns>The atomised <paramref name="a"/>.</returns>
    private IEnumerable<IAtom> FromHtmlImage(HtmlImage a)
    {
        // With image comparison on, the source is part of the key, so images with different
        // sources get different characters and show as changed; otherwise every image with the
        // same tag matches.
        var encoding = _compareImages ?
            _characterManager.GetSpecialCharacterFor((a.TagName, a.Src)) :
            _characterManager.GetSpecialCharacterFor(a.TagName);
        yield return new IndivisibleAtom(encoding, a);
    }

    /// <summary>
    /// Converts the given <paramref name="a"/> and all enclosed atoms, into atoms.
    /// </summary>
    /// <param name="a">The <see cref="IDivisibleRunContent"/> to convert.</param>
    /// <returns>The atomised <paramref name="a"/>.</returns>
    private IEnumerable<IAtom> FromDivisibleRunContent(IDivisibleRunContent a)
    {
        // Start and end use different keys (0 and 1), so the opening and closing markers of one
        // tag get different characters, while the same tag gets the same pair in both versions so
        // the diff can line them up.
        var startEncoding = _characterManager.GetSpecialCharacterFor((a.TagName, 0));
        yield return new DivisibleContainerStartAtom(startEncoding, a);

        // Divisible content must also be an HtmlContainer; the cast throws otherwise.
        var container = (HtmlContainer)a;
        // Nested containers are expanded recursively, so their atoms sit between this container's
        // start and end markers. Children that are not run content are dropped.
        foreach (var atom in container.Elements().OfType<IRunContent>().SelectMany(ToAtoms))
            yield return atom;

        var endEncoding = _characterManager.GetSpecialCharacterFor((a.TagName, 1));
        yield return new DivisibleContainerEndAtom(endEncoding, a);
    }
}

/// <summary>
/// An atom that represents a single character, no matter where it came from.
/// </summary>
internal sealed record TextAtom(
    char Encoding,
    HtmlTextElement TextElement)
    : IAtom
{
    IHtmlElement IAtom.Element => TextElement;

    public override string ToString() => $"{Encoding}";
}

/// <summary>
/// An atom that represents an indivisible element.
/// </summary>
internal sealed record IndivisibleAtom(
    char Encoding,
    IIndivisibleRunContent Element)
    : IAtom
{
    IHtmlElement IAtom.Element => Element;

    public override string ToString() => $"{Encoding} ({Element.TagName})";
}

/// <summary>
/// An atom that represents the start of a divisible container (e.g. <c>span</c> element).
/// </summary>
internal sealed record DivisibleContainerStartAtom(
    char Encoding,
    IDivisibleRunContent Container)
    : IDivisibleContainerAtom
{
    IHtmlElement IAtom.Element => Container;

    public override string ToString() => $"{Encoding} (start {Container.TagName})";
}
