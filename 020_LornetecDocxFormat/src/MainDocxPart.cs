/*
 * Wraps the main document part of a WordprocessingML package and acts as the entry point to its
 * related parts. It finds those parts by relationship type, adds new ones from default templates
 * or caller streams, and replaces their roots with cloned elements. Footnotes, endnotes, comments,
 * numbering and style definitions are parsed lazily into objects cached in fields. The methods
 * that replace a part's root clear the matching cache, so the next read rebuilds it from the new
 * XML. Glossary parts are cached in the inherited Parts map, and Flush walks that map so each part
 * held there is written along with this one.
 */
namespace Lornetec.Docx.Format;

using System.Diagnostics.CodeAnalysis;
using System.Text;
using log4net;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Format.Templates;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Opc;
using Lornetec.Utilities.NetStandard;
using Lornetec.Xml;

/// <summary>
/// Most mutating members call AssertEditable before touching the package. The read-only view is
/// exposed through the explicit IReadOnlyMainDocxPart members at the end.
/// </summary>
public sealed class MainDocxPart : DocxPart, IReadOnlyMainDocxPart
{
    /// <summary>
    /// Used only by GetDocxAltChunk, to warn about an altChunk that claims a docx content type but
    /// cannot be opened.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(MainDocxPart));

    /// <summary>
    /// Built from the footnotes part root on the first footnote lookup. AddFootnote and
    /// RemoveFootnote update both this map and the XML tree so the two stay in step.
    /// </summary>
    private IDictionary<FootnoteId, XElement>? _footnotes;
    /// <summary>
    /// Endnote counterpart of _footnotes, built and maintained the same way by the endnote methods.
    /// </summary>
    private IDictionary<EndnoteId, XElement>? _endnotes;
    /// <summary>
    /// Cleared by AddOrReplaceNumberingDefinitionsPart together with _cachedNumberingDefinitions,
    /// so both are rebuilt from the new numbering root.
    /// </summary>
    private Dictionary<string, AbstractNumberingDefinition>? _cachedAbstractNumberingDefinitions;
    private Dictionary<string, NumberingDefinition>? _cachedNumberingDefinitions;
    /// <summary>
    /// Cleared by AddOrReplaceStylePart so StyleDefinitions is reparsed from the new styles root.
    /// </summary>
    private StyleDefinitions? _styleDefinitions;
    /// <summary>
    /// Declared nullable but assigned in the constructor and again in AddOrReplaceStylePart, which
    /// is why the property getter can use the null-forgiving operator.
    /// </summary>
    private EffectiveStyleDefinitionsCache? _effectiveStyleDefinitionsCache;
    /// <summary>
    /// Cleared only by ReplaceCommentsPart; until then CommentsDict keeps returning the first
    /// dictionary it built.
    /// </summary>
    private IReadOnlyDictionary<CommentId, IReadOnlyXElement>? _commentsDict;

    /// <summary>
    /// Private so that instances are created through From. The effective style cache is created
    /// here so EffectiveStyleDefinitionsCache is never read before it is assigned.
    /// </summary>
    private MainDocxPart(OpcPackage package, OpcPartName partName, bool isEditable)
        : base(package, partName, isEditable)
    {
        EffectiveStyleDefinitionsCache = new EffectiveStyleDefinitionsCache(this);
    }

    internal static MainDocxPart From(OpcPackage package, OpcPartName partName, bool isEditable)
    {
        return new MainDocxPart(package, partName, isEditable);
    }

    public override XElement XRoot
    {
        get => base.XRoot;
    }

    #region Optional Parts

    /// <summary>
    /// Resolved on every access through the relationship type rather than cached. A null result
    /// means the part is absent, which AddFootnotesPart's assertion depends on.
    /// </summary>
    public DocxPart FootnotesPart
    {
        get
        {
            const string footnotesRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/footnotes";
            return GetPartByRelationshipType(footnotesRelationship);
        }
    }

    public DocxPart EndnotesPart
    {
        get
        {
            const string endnotesRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/endnotes";
            return GetPartByRelationshipType(endnotesRelationship);
        }
    }

    /// <summary>
    /// Typed as IReadOnlyDocxPart; AddOrReplaceStylePart looks the same part up again as a DocxPart
    /// when it needs to write to it.
    /// </summary>
    public IReadOnlyDocxPart StylesPart
    {
        get
        {
            const string stylesRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles";
            return GetPartByRelationshipType(stylesRelationship);
        }
    }

    public IReadOnlyDocxPart ThemePart
    {
        get
        {
            const string themeRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme";
            return GetPartByRelationshipType(themeRelationship);
        }
    }

    public IReadOnlyDocxPart NumberingDefinitionsPart
    {
        get
        {
            const string numberingRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/numbering";
            return GetPartByRelationshipType(numberingRelationship);
        }
    }

    public IReadOnlyDocxPart CommentsPart
    {
        get
        {
            const string commentsRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments";
            return GetPartByRelationshipType(commentsRelationship);
        }
    }

    /// <summary>
    /// The commentsIds, commentsExtended and commentsExtensible parts use Office extension
    /// relationship types. The matching AddOrReplace methods below create them when they are
    /// missing.
    /// </summary>
    public IReadOnlyDocxPart CommentIdsPart
    {
        get
        {
            const string commentIdsRelationship =
                "http://schemas.microsoft.com/office/2016/09/relationships/commentsIds";
            return GetPartByRelationshipType(commentIdsRelationship);
        }
    }

    public IReadOnlyDocxPart CommentsExtendedPart
    {
        get
        {
            const string commentsExtendedRelationship =
                "http://schemas.microsoft.com/office/2011/relationships/commentsExtended";
            return GetPartByRelationshipType(commentsExtendedRelationship);
        }
    }

    public IReadOnlyDocxPart CommentsExtensiblePart
    {
        get
        {
            const string commentsExtensibleRelationship =
                "http://schemas.microsoft.com/office/2018/08/relationships/commentsExtensible";
            return GetPartByRelationshipType(commentsExtensibleRelationship);
        }
    }

    public DocxPart PeoplePart
    {
        get
        {
            const string commentsRelationship = "http://schemas.microsoft.com/office/2011/relationships/people";
            return GetPartByRelationshipType(commentsRelationship);
        }
    }

    /// <summary>
    /// Headers and footers may each occur several times, so they are returned as sequences rather
    /// than single parts.
    /// </summary>
    public IEnumerable<DocxPart> HeaderParts
    {
        get
        {
            const string headerRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/header";
            return GetPartsByRelationshipType(headerRelationship);
        }
    }

    public IEnumerable<DocxPart> FooterParts
    {
        get
        {
            const string footerRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/footer";
            return GetPartsByRelationshipType(footerRelationship);
        }
    }

    /// <summary>
    /// Selected through GetPartsByRelationshipSuffix with "chart", not by a full relationship URI
    /// as most other getters here do.
    /// </summary>
    public IEnumerable<DocxPart> ChartParts
    {
        get { return GetPartsByRelationshipSuffix("chart"); }
    }

    public IEnumerable<DocxPart> CustomXmlParts
    {
        get { return GetPartsByRelationshipSuffix("customXml"); }
    }

    public DocxPart Settings
    {
        get
        {
            const string settingsRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/settings";
            return GetPartByRelationshipType(settingsRelationship);
        }
    }

    public DocxPart FontTablePart
    {
        get
        {
            const string fontTablePartRelationship =
                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/fontTable";
            return GetPartByRelationshipType(fontTablePartRelationship);
        }
    }

    /// <summary>
    /// Takes the first relationship whose type ends with "/glossaryDocument". It then checks that
    /// the package still holds the target, reuses a cached instance from Parts if there is one, and
    /// otherwise creates and caches a new GlossaryPart.
    /// </summary>
    public GlossaryPart? GlossaryPart
    {
        get
        {
            OpcPartName? partName = GetRelationships()
                .FirstOrDefault(candidate => candidate.RelationshipType.EndsWith(
                    "/glossaryDocument",
                    StringComparison.Ordinal))?.ResolvedPartName;

            if (partName == null)
            {
                return null;
            }

            // The relationship can outlive its target part. In that case any stale Parts entry for
            // the URI is dropped so Flush no longer reaches it.
            if (!Package.TryGetPart(partName.Value, out _))
            {
                Parts.Remove(partName.Value.Uri);
                return null;
            }

            // Reusing the cached object means every access returns the instance that Flush reaches
            // through Parts. If a plain DocxPart is cached under this URI, the as cast yields
            // null.
            if (Parts.TryGetValue(partName.Value.Uri, out DocxPart? existingPart))
            {
                return existingPart as GlossaryPart;
            }

            GlossaryPart part = GlossaryPart.From(Package, partName.Value, IsEditable);
            Parts[partName.Value.Uri] = part;
            return part;
        }
    }

    /// <returns>The ID of the newly added header part.</returns>
    public string AddDefaultHeaderPart()
    {
        // Copies the default header template into a new part under the header relationship. The
        // using declaration disposes the template stream once AddNewPart returns.
        AssertEditable(nameof(AddDefaultHeaderPart));

        const string headerPartUri = "/word/header1.xml";
        const string headerRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/header";
        const string headerPartContentType =
            "application/vnd.openxmlformats-officedocument.wordprocessingml.header+xml";

        using Stream stream = DefaultTemplates.DefaultHeaderPart.GetStream();

        return AddNewPart(headerRelationship, headerPartUri, headerPartContentType, stream);
    }

    /// <returns>The ID of the newly added footer part.</returns>
    public string AddDefaultFooterPart()
    {
        // Same steps as AddDefaultHeaderPart, using the footer template, URI and content type.
        AssertEditable(nameof(AddDefaultFooterPart));

        const string footerPartUri = "/word/footer1.xml";
        const string footerRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/footer";
        const string footerPartContentType =
            "application/vnd.openxmlformats-officedocument.wordprocessingml.footer+xml";

        using Stream stream = DefaultTemplates.DefaultFooterPart.GetStream();

        return AddNewPart(footerRelationship, footerPartUri, footerPartContentType, stream);
    }

    /// <returns>The ID of the newly added footnotes part.</returns>
    public string AddFootnotesPart(Template template)
    {
        // A document can hold only one footnotes part, so this asserts that none is present before
        // adding one built from the caller's template.
        Assert.That(FootnotesPart == null, "can only add one Footnotes part per document");

        const string footnotesPartUri = "/word/footnotes.xml";
        const string footnotesRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/footnotes";
        const string footnotesContentType =
            "application/vnd.openxmlformats-officedocument.wordprocessingml.footnotes+xml";

        using Stream stream = template.GetStream();

        return AddNewPart(footnotesRelationship, footnotesPartUri, footnotesContentType, stream);
    }

    /// <summary>
    /// On first use, keys every child of the footnotes root by FootnoteId.From. A footnotes part
    /// must exist by then, and a repeated id makes ToDictionary throw.
    /// </summary>
    private IDictionary<FootnoteId, XElement> _FootnotesDictionary()
    {
        _footnotes ??= FootnotesPart.XRoot!.Elements().ToDictionary(FootnoteId.From);
        return _footnotes;
    }

    public bool TryGetFootnoteById(FootnoteId footnoteId, [NotNullWhen(true)] out XElement? footnote)
    {
        return _FootnotesDictionary().TryGetValue(footnoteId, out footnote);
    }

    /// <summary>
    /// The dictionary indexer throws for an unknown id before anything changes. Otherwise the entry
    /// leaves the map and the element leaves the XML tree.
    /// </summary>
    public void RemoveFootnote(FootnoteId footnoteId)
    {
        AssertEditable(nameof(RemoveFootnote));

        XElement element = _FootnotesDictionary()[footnoteId];
        _FootnotesDictionary().Remove(footnoteId);
        element.Remove();
    }

    /// <summary>
    /// The caller's element is cloned, so the caller's element is not moved into this tree. The id
    /// is read from the clone and then used as the map key.
    /// </summary>
    public void AddFootnote(IReadOnlyXElement footnote)
    {
        AssertEditable(nameof(AddFootnote));

        Assert.That(footnote.Name == Schema.XNames.W.footnote, "element not of type footnote");

        var newFootnote = footnote.Clone();
        var footnoteId = FootnoteId.From(newFootnote);

        FootnotesPart.XRoot!.Add(newFootnote);
        // Indexer assignment replaces any map entry that already has this id instead of throwing.
        _FootnotesDictionary()[footnoteId] = newFootnote;
    }

    /// <returns>The ID of the newly added endnotes part.</returns>
    public string AddEndnotesPart(Template template)
    {
        // Same single-part rule and template handling as AddFootnotesPart, applied to endnotes.
        Assert.That(EndnotesPart == null, "can only add one Endnotes part per document");

        const string endnotesPartUri = "/word/endnotes.xml";
        const string endnotesRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/endnotes";
        const string endnotesContentType =
            "application/vnd.openxmlformats-officedocument.wordprocessingml.endnotes+xml";

        using Stream stream = template.GetStream();

        return AddNewPart(endnotesRelationship, endnotesPartUri, endnotesContentType, stream);
    }

    /// <summary>
    /// Endnote counterpart of _FootnotesDictionary; it needs an endnotes part and unique ids in the
    /// same way.
    /// </summary>
    private IDictionary<EndnoteId, XElement> _EndnotesDictionary()
    {
        _endnotes ??= EndnotesPart.XRoot!.Elements().ToDictionary(EndnoteId.From);
        return _endnotes;
    }

    public bool TryGetEndnoteById(EndnoteId endnoteId, [NotNullWhen(true)] out XElement? endnote)
    {
        return _EndnotesDictionary().TryGetValue(endnoteId, out endnote);
    }

    /// <summary>
    /// Throws for an unknown id before changing either the map or the tree.
    /// </summary>
    public void RemoveEndnote(EndnoteId endnoteId)
    {
        AssertEditable(nameof(RemoveEndnote));

        XElement element = _EndnotesDictionary()[endnoteId];
        _EndnotesDictionary().Remove(endnoteId);
        element.Remove();
    }

    /// <summary>
    /// Clones the input and registers the clone under its own id, as AddFootnote does.
    /// </summary>
    public void AddEndnote(IReadOnlyXElement endnote)
    {
        AssertEditable(nameof(AddEndnote));

        Assert.That(endnote.Name == Schema.XNames.W.endnote, "element not of type endnote");

        var newEndnote = endnote.Clone();
        var endnoteId = EndnoteId.From(newEndnote);

        EndnotesPart.XRoot!.Add(newEndnote);
        _EndnotesDictionary()[endnoteId] = newEndnote;
    }

    /// <returns>The ID of the newly added numbering definitions part.</returns>
    public string AddDefaultNumberingDefinitionsPart()
    {
        // Asserts that no numbering part exists before adding one built from the default numbering
        // template.
        AssertEditable(nameof(AddDefaultNumberingDefinitionsPart));
        Assert.That(NumberingDefinitionsPart == null, "NumberingDefinitionsPart is null");

        const string defaultNumberingPartUri = "/word/numbering.xml";
        const string defaultNumberingRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/numbering";
        const string defaultNumberingPartContentType =
            "application/vnd.openxmlformats-officedocument.wordprocessingml.numbering+xml";

        using Stream stream = DefaultTemplates.DefaultNumberingPart.GetStream();

        return AddNewPart(defaultNumberingRelationship, defaultNumberingPartUri, defaultNumberingPartContentType,
            stream);
    }

    /// <summary>
    /// Reuses the existing numbering part, or creates one from the default template and fetches it
    /// by the returned id. It then overwrites the root with a clone of the input.
    /// </summary>
    public void AddOrReplaceNumberingDefinitionsPart(IReadOnlyXElement root)
    {
        AssertEditable(nameof(AddOrReplaceNumberingDefinitionsPart));

        Assert.That(root.Name == Schema.XNames.W.numbering, "root.Name == W.numbering");

        const string numberingRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/numbering";
        DocxPart? numberingDefinitionsPart = GetPartByRelationshipType(numberingRelationship);

        if (numberingDefinitionsPart == null)
        {
            string partId = AddDefaultNumberingDefinitionsPart();
            numberingDefinitionsPart = GetPartById(partId);
        }

        numberingDefinitionsPart.XRoot = root.Clone();

        // Both numbering caches are derived from the replaced root, so they are cleared and the
        // next read rebuilds them.
        _cachedAbstractNumberingDefinitions = null;
        _cachedNumberingDefinitions = null;
    }

    /// <summary>
    /// Parses each w:abstractNum child and keys it by AbstractNumId through
    /// ToDictionaryIgnoringDoubles. With no numbering part, a new DefaultDictionary is used, and
    /// that fallback is cached as well until AddOrReplaceNumberingDefinitionsPart clears it.
    /// </summary>
    public Dictionary<string, AbstractNumberingDefinition> AbstractNumberingDefinitions =>
        _cachedAbstractNumberingDefinitions ??=
            NumberingDefinitionsPart?.XRoot.AssertNotNull().Elements(Schema.XNames.W.abstractNum)
                .Select(AbstractNumberingDefinition.From)
                .ToDictionaryIgnoringDoubles(and => and.AbstractNumId)
            ?? new DefaultDictionary<string, AbstractNumberingDefinition>();

    /// <summary>
    /// Built by NumberingDefinition.BuildNumberingDefinitions from this part and cached under the
    /// same clearing rule as AbstractNumberingDefinitions.
    /// </summary>
    public Dictionary<string, NumberingDefinition> NumberingDefinitions =>
        _cachedNumberingDefinitions ??=
            NumberingDefinition.BuildNumberingDefinitions(this);

    /// <returns>The ID of the newly added settings part.</returns>
    public string AddDefaultSettingsPart()
    {
        // Asserts that no settings part exists before adding the default settings template.
        AssertEditable(nameof(AddDefaultSettingsPart));
        Assert.That(Settings == null, "can only add one Settings part per document");

        const string defaultSettingsUri = "/word/settings.xml";
        const string defaultSettingsRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/settings";
        const string defaultSettingsContentType =
            "application/vnd.openxmlformats-officedocument.wordprocessingml.settings+xml";

        using Stream stream = DefaultTemplates.DefaultSettingsPart.GetStream();

        return AddNewPart(defaultSettingsRelationship, defaultSettingsUri, defaultSettingsContentType, stream);
    }

    /// <returns>The ID of the newly added styles part.</returns>
    public string AddDefaultStylesPart()
    {
        // Adds the default styles template; AddOrReplaceStylePart uses it when the document has no
        // styles part yet.
        AssertEditable(nameof(AddDefaultStylesPart));

        const string defaultStylesUri = "/word/styles.xml";
        const string defaultStylesRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles";
        const string defaultStylesContentType =
            "application/vnd.openxmlformats-officedocument.wordprocessingml.styles+xml";

        using Stream stream = DefaultTemplates.DefaultStylesPart.GetStream();

        return AddNewPart(defaultStylesRelationship, defaultStylesUri, defaultStylesContentType, stream);
    }

    /// <summary>
    /// Finds or creates the styles part, then overwrites its root with a clone of the input.
    /// </summary>
    public void AddOrReplaceStylePart(IReadOnlyXElement root)
    {
        AssertEditable(nameof(AddOrReplaceStylePart));

        Assert.That(root != null);
        Assert.That(root.Name == Schema.XNames.W.styles, "root!.Name == W.styles");

        const string stylesRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles";
        DocxPart? stylesPart = GetPartByRelationshipType(stylesRelationship);

        if (stylesPart == null)
        {
            string partId = AddDefaultStylesPart();
            stylesPart = GetPartById(partId);
        }

        stylesPart.XRoot = root.Clone();

        // Both caches derive from the styles root. The effective cache gets a fresh instance
        // rather than being nulled, so the property getter never sees null.
        _styleDefinitions = null;
        EffectiveStyleDefinitionsCache = new EffectiveStyleDefinitionsCache(this);
    }

    /// <summary>
    /// Parsed from StylesPart on first access and kept until AddOrReplaceStylePart clears it.
    /// </summary>
    public StyleDefinitions StyleDefinitions => _styleDefinitions ??= StyleDefinitions.From(StylesPart);

    public EffectiveStyleDefinitionsCache EffectiveStyleDefinitionsCache
    {
        get => _effectiveStyleDefinitionsCache!;
        private set => _effectiveStyleDefinitionsCache = value;
    }

    /// <returns>The ID of the newly added comments part.</returns>
    public string AddDefaultCommentsPart(Template template)
    {
        // Despite its name, this builds the comments part from the caller's template, and it
        // asserts that no comments part exists yet.
        Assert.That(CommentsPart == null, "can only add one comments part per document");

        const string commentsPartUri = "/word/comments.xml";
        const string commentsRelationship =
            "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments";
        const string commentsContentType =
            "application/vnd.openxmlformats-officedocument.wordprocessingml.comments+xml";

        using Stream stream = template.GetStream();

        return AddNewPart(commentsRelationship, commentsPartUri, commentsContentType, stream);
    }

    /// <summary>
    /// Unlike the other replace methods, this never creates the part: a comments part must already
    /// exist. The cast reaches the writable XRoot behind the read-only CommentsPart property.
    /// </summary>
    public void ReplaceCommentsPart(IReadOnlyXElement root)
    {
        AssertEditable(nameof(ReplaceCommentsPart));
        Assert.That(root.Name == Schema.XNames.W.comments, "root.Name == W.comments");

        ((DocxPart)CommentsPart.AssertNotNull()).AssertNotNull().XRoot = root.Clone();
        // Clearing the cache makes CommentsDict re-key the comments from the new root.
        _commentsDict = null;
    }

    /// <summary>
    /// Finds the commentsExtended part, or creates it, and then sets its root to a clone of the
    /// input. This part has no cache here, so nothing else needs to be cleared.
    /// </summary>
    public void AddOrReplaceCommentsExtendedPart(IReadOnlyXElement root)
    {
        AssertEditable(nameof(AddOrReplaceCommentsExtendedPart));
        Assert.That(root != null);
        Assert.That(root.Name == Schema.XNames.W15.commentsEx, "root!.Name == W15.commentsEx");

        const string commentsExtendedRelationship =
            "http://schemas.microsoft.com/office/2011/relationships/commentsExtended";
        DocxPart? commentsExtendedPart = GetPartByRelationshipType(commentsExtendedRelationship);

        if (commentsExtendedPart == null)
        {
            const string commentsExtendedPartUri = "/word/commentsExtended.xml";
            const string commentsExtendedContentType =
                "application/vnd.openxmlformats-officedocument.wordprocessingml.commentsExtended+xml";

            // Add an empty part first
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes("<w15:commentsEx" +
                                                                 " xmlns:w15=\"http://schemas.microsoft.com/office/word/2012/wordml\"/>"));
            // AddNewPart needs initial content, so a bare root element with the w15 namespace is
            // written first. The clone assigned below replaces it at once.
            string partId = AddNewPart(commentsExtendedRelationship, commentsExtendedPartUri,
                commentsExtendedContentType, stream);
            commentsExtendedPart = GetPartById(partId);
        }

        commentsExtendedPart.XRoot = root.Clone();
    }

    /// <summary>
    /// Same find-or-create-then-replace steps as the commentsExtended method, for the commentsIds
    /// part with the w16cid namespace.
    /// </summary>
    public void AddOrReplaceCommentIdsPart(IReadOnlyXElement root)
    {
        AssertEditable(nameof(AddOrReplaceCommentIdsPart));
        Assert.That(root != null);
        Assert.That(root.Name == Schema.XNames.W16cid.commentsIds, "root!.Name == W16cid.commentsIds");

        const string commentIdsRelationship =
            "http://schemas.microsoft.com/office/2016/09/relationships/commentsIds";
        DocxPart? commentIdsPart = GetPartByRelationshipType(commentIdsRelationship);

        if (commentIdsPart == null)
        {
            const string commentIdsPartUri = "/word/commentsIds.xml";
            const string commentIdsContentType =
                "application/vnd.openxmlformats-officedocument.wordprocessingml.commentsIds+xml";

            // Add an empty part first
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes("<w16cid:commentsIds" +
                                                                 " xmlns:w16cid=\"http://schemas.microsoft.com/office/word/2016/wordml/cid\"/>"));

            string partId = AddNewPart(commentIdsRelationship, commentIdsPartUri, commentIdsContentType, stream);
            commentIdsPart = GetPartById(partId);
        }

        commentIdsPart.XRoot = root.Clone();
    }

    /// <summary>
    /// Same find-or-create-then-replace steps for the commentsExtensible part with the w16cex
    /// namespace.
    /// </summary>
    public void AddOrReplaceCommentsExtensiblePart(IReadOnlyXElement root)
    {
        AssertEditable(nameof(AddOrReplaceCommentsExtensiblePart));
        Assert.That(root != null);
        Assert.That(root.Name == Schema.XNames.W16cex.commentsExtensible, "root!.Name == W16cex.commentsExtensible");

        const string commentsExtensibleRelationship =
            "http://schemas.microsoft.com/office/2018/08/relationships/commentsExtensible";
        DocxPart? commentsExtensiblePart = GetPartByRelationshipType(commentsExtensibleRelationship);

        if (commentsExtensiblePart == null)
        {
            const string commentsExtensiblePartUri = "/word/commentsExtensible.xml";
            const string commentsExtensibleContentType =
                "application/vnd.openxmlformats-officedocument.wordprocessingml.commentsExtensible+xml";

            // Add an empty part first
            using var stream = new MemoryStream(Encoding.UTF8.GetBytes("<w16cex:commentsExtensible" +
                                                                 " xmlns:w16cex=\"http://schemas.microsoft.com/office/word/2018/wordml/cex\"/>"));

            string partId = AddNewPart(commentsExtensibleRelationship, commentsExtensiblePartUri,
                commentsExtensibleContentType, stream);
            commentsExtensiblePart = GetPartById(partId);
        }

        commentsExtensiblePart.XRoot = root.Clone();
    }

    /// <summary>
    /// A missing comments part or root yields an empty dictionary through EmptyIfNull, and that
    /// empty result is cached too. CommentId.From supplies the keys, so a repeated comment id makes
    /// ToDictionary throw.
    /// </summary>
    public IReadOnlyDictionary<CommentId, IReadOnlyXElement> CommentsDict =>
        _commentsDict ??= (CommentsPart?.XRoot?.Elements()).EmptyIfNull()
            .ToDictionary(CommentId.From, c => c);

    #endregion

    #region Docx Alt Chunks

    /// <summary>
    /// Returns a cloned copy of the root of an embedded docx referenced by a relationship id. Parts
    /// whose content type does not contain "wordprocessingml.document", compared
    /// case-insensitively, yield null.
    /// </summary>
    public IReadOnlyXElement? GetDocxAltChunk(string id)
    {
        var part = GetPartById(id);

        if (!part.ContentType.Contains("wordprocessingml.document", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        using Stream origStream = part.GetStream();
        // The part stream is copied into memory because DocxDocument.Open is handed a byte array
        // here.
        using var ms = new MemoryStream();
        origStream.CopyTo(ms);
        try
        {
            // The nested document is opened read-only, and its root is cloned so the result stays
            // usable after the using declaration disposes the document.
            using var doc = DocxDocument.Open(ms.ToArray(), isEditable: false);
            return doc.MainDocxPart.XRoot.Clone();
        }
        catch (Exception ex)
            when (ex is OpcPackageException or DocxDocumentException or InvalidDataException
                      or System.Xml.XmlException)
        {
            // Only the four exception types in the filter are logged and turned into null; any
            // other exception propagates to the caller.
            Log.Warn($"altChunk {id} claims a docx content type but failed to open", ex);
            // Malformed container; treat like any other broken part.
            return null;
        }
    }

    public IEnumerable<DocxPart> GetAltChunks()
    {
        // Alternative-format chunks are found by their exact relationship type. Each result can be
        // passed by id to GetDocxAltChunk.
        const string altChunk = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/aFChunk";
        return GetPartsByRelationshipType(altChunk);
    }

    #endregion

    /// <returns>The ID of the newly added image part.</returns>
    public string AddImagePart(Stream stream, DocxImageType partType)
    {
        // The enum value picks the MIME type and file extension. An unknown value throws
        // ArgumentOutOfRangeException before any part is added.
        AssertEditable(nameof(AddImagePart));

        (string contentType, string ext) = partType switch
        {
            DocxImageType.Bmp => ("image/bmp", "bmp"),
            DocxImageType.Gif => ("image/gif", "gif"),
            DocxImageType.Png => ("image/png", "png"),
            DocxImageType.Tiff => ("image/tiff", "tif"),
            DocxImageType.Icon => ("image/x-icon", "ico"),
            DocxImageType.Pcx => ("image/x-pcx", "pcx"),
            DocxImageType.Jpeg => ("image/jpeg", "jpeg"),
            DocxImageType.Emf => ("image/x-emf", "emf"),
            DocxImageType.Wmf => ("image/x-wmf", "wmf"),
            DocxImageType.Svg => ("image/svg+xml", "svg"),
            _ => throw new ArgumentOutOfRangeException(nameof(partType), partType, null)
        };

        const string relationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image";
        // The extension is appended to a fixed base name, so for example Png gives
        // "/word/media/image1.png" with content type "image/png". The caller's stream is passed on
        // undisposed.
        string partUri = "/word/media/image1." + ext;

        return AddNewPart(relationship, partUri, contentType, stream);
    }

    #region VBA Macros

    /// <summary>
    /// True when any relationship type ends with "/vbaProject", whether or not the target part is
    /// present.
    /// </summary>
    public bool HasVbaProject
    {
        get
        {
            return GetRelationships().Any(relationship =>
                relationship.RelationshipType.EndsWith("/vbaProject", StringComparison.Ordinal));
        }
    }

    /// <summary>
    /// Acts only on the first matching relationship and returns quietly when there is none.
    /// </summary>
    public void RemoveVbaProject()
    {
        OpcRelationship? relationship = GetRelationships()
            .FirstOrDefault(relationship =>
                relationship.RelationshipType.EndsWith("/vbaProject", StringComparison.Ordinal));

        if (relationship == null)
        {
            return;
        }

        // If the part cannot be deleted by relationship id, the relationship alone is removed, so
        // HasVbaProject turns false either way.
        if (!DeletePart(relationship.Id))
        {
            DeleteRelationship(relationship.Id);
        }
    }

    #endregion

    #region IReadOnlyMainDocxPart

    /// <summary>
    /// These explicit members forward to the public ones, so callers holding the read-only
    /// interface receive read-only typed views.
    /// </summary>
    IReadOnlyXElement IReadOnlyMainDocxPart.XRoot => XRoot;
    IReadOnlyDocxPart IReadOnlyMainDocxPart.FootnotesPart => FootnotesPart;
    IReadOnlyDocxPart IReadOnlyMainDocxPart.EndnotesPart => EndnotesPart;
    IReadOnlyDocxPart IReadOnlyMainDocxPart.StylesPart => StylesPart;
    IReadOnlyDocxPart IReadOnlyMainDocxPart.ThemePart => ThemePart;
    IReadOnlyDocxPart IReadOnlyMainDocxPart.CommentsPart => CommentsPart;
    StyleDefinitions IReadOnlyMainDocxPart.StylesPartDefinitions => StyleDefinitions;
    IReadOnlyDocxPart IReadOnlyMainDocxPart.NumberingDefinitionsPart => NumberingDefinitionsPart;
    IEnumerable<IReadOnlyDocxPart> IReadOnlyMainDocxPart.HeaderParts => HeaderParts;
    IEnumerable<IReadOnlyDocxPart> IReadOnlyMainDocxPart.FooterParts => FooterParts;
    IEnumerable<IReadOnlyDocxPart> IReadOnlyMainDocxPart.ChartParts => ChartParts;
    IReadOnlyDocxPart IReadOnlyMainDocxPart.Settings => Settings;
    IReadOnlyGlossaryPart? IReadOnlyMainDocxPart.GlossaryPart => GlossaryPart;
    IReadOnlyDictionary<string, NumberingDefinition> IReadOnlyMainDocxPart.NumberingDefinitions =>
        NumberingDefinitions;
    IReadOnlyDictionary<string, AbstractNumberingDefinition> IReadOnlyMainDocxPart.AbstractNumberingDefinitions =>
        AbstractNumberingDefinitions;

    /// <summary>
    /// Adapts the XElement out parameter to IReadOnlyXElement, since out parameters cannot change
    /// type through covariance.
    /// </summary>
    bool IReadOnlyMainDocxPart.TryGetFootnoteById(FootnoteId id, [NotNullWhen(true)] out IReadOnlyXElement? footnote)
    {
        if (TryGetFootnoteById(id, out XElement? tmp))
        {
            footnote = tmp;
            return true;
        }

        footnote = null;
        return false;
    }

    /// <summary>
    /// Endnote adapter that works the same way as the footnote one above.
    /// </summary>
    bool IReadOnlyMainDocxPart.TryGetEndnoteById(EndnoteId id, [NotNullWhen(true)] out IReadOnlyXElement? endnote)
    {
        if (TryGetEndnoteById(id, out XElement? tmp))
        {
            endnote = tmp;
            return true;
        }

        endnote = null;
        return false;
    }

    #endregion

    /// <summary>
    /// Writes this part through the base class and then every part held in Parts, and reports
    /// whether any of them changed.
    /// </summary>
    public override bool Flush()
    {
        bool changed = base.Flush();

        // Avoid Linq `.Any`, since we need to flush *all* parts
        bool[] flushes = Parts.Values.Select(part => part.Flush()).ToArray();

        return changed || flushes.Any(flushed => flushed);
    }

    /// <summary>
    /// Removes the given part through the inherited DeleteRelatedPart. RemoveVbaProject instead
    /// calls a DeletePart overload that takes a relationship id.
    /// </summary>
    public void DeletePart(DocxPart part)
    {
        DeleteRelatedPart(part);
    }

    /// <summary>
    /// Forwards to the base implementation so the operation is reachable through this type.
    /// </summary>
    public void DeleteParts(IEnumerable<DocxPart> parts)
    {
        base.DeleteParts(parts);
    }
}
