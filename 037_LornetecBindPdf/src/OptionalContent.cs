/*
 * Works out which optional-content groups the catalog's default configuration hides, then answers
 * whether a group, a membership dictionary, a resource tree or a run of content operators falls
 * under a hidden group. The constructor fills the hidden-id set once. IsOff and Visibility call
 * each other and share one depth counter. ReachesOff and FormReachesOff recurse through nested
 * form XObjects with one shared seen set. HiddenOps and Appearances are static helpers that take
 * the computed instance or an annotation.
 */
using Lornetec.PDF.Qpdf;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// OFF set from the document catalog. depth caps cyclic/deep OCMD references.
/// </summary>
sealed internal class OptionalContent
{
    /// <summary>
    /// Object ids of hidden groups; it stays empty when the catalog has no /OCProperties or /D
    /// configuration.
    /// </summary>
    HashSet<int> off = new();

    public OptionalContent(QPdfDoc doc)
    {
        // Without both dictionaries nothing is hidden, so Any is false and every later check
        // returns early.
        if (doc.Root.GetValueOrDefault<QPdfObject>("/OCProperties") is not QPdfDict oc || oc.GetValueOrDefault<QPdfObject>("/D") is not QPdfDict cfg)
            return;

        var groups = Ids(oc.GetValueOrDefault<QPdfObject>("/OCGs") as QPdfArray);
        var on = Ids(cfg.GetValueOrDefault<QPdfObject>("/ON") as QPdfArray);
        // True only when /BaseState is /OFF; any other value or a missing entry leaves unlisted
        // groups visible.
        var on_initially = cfg.GetValueOrDefault<QPdfObject>("/BaseState") is QPdfName { Value: "/OFF" };

        // Under /OFF every group in /OCGs is hidden unless /ON names it, e.g. groups {5,7,9} with
        // /ON [7] hide 5 and 9.
        if (on_initially)
            off.UnionWith(groups.Where(id => !on.Contains(id)));

        // Groups in /OFF are hidden under every base state, even if /ON also lists them.
        off.UnionWith(Ids(cfg.GetValueOrDefault<QPdfObject>("/OFF") as QPdfArray));
    }

    public bool Any => off.Count > 0;

    /// <summary>
    /// Only indirect entries are kept, since ids are the only key; direct entries and a null array
    /// yield an empty set.
    /// </summary>
    static HashSet<int> Ids(QPdfArray? array) =>
        array?.Items.Where(o => o.IsIndirect()).Select(o => o.GetId().Id).ToHashSet() ?? new HashSet<int>();

    public bool IsOff(QPdfObject? oc, int depth = 0)
    {
        // Anything that is not a dictionary, or nesting deeper than 32, counts as visible.
        if (oc is not QPdfDict dict || depth > 32)
            return false;

        // A plain group is hidden only if it is indirect and its id is in the hidden set.
        if (dict.GetValueOrDefault<QPdfName>("/Type")?.Value != "/OCMD")
            return oc.IsIndirect() && off.Contains(oc.GetId().Id);

        // A /VE expression overrides /OCGs and /P when present.
        if (dict.GetValueOrDefault<QPdfArray>("/VE") is { } ve)
            return !Visibility(ve, depth);

        List<QPdfDict> memberships = dict.GetValueOrDefault<QPdfObject>("/OCGs") switch
        {
            QPdfArray array => array.Items.OfType<QPdfDict>().ToList(),
            QPdfDict single => [single],
            _ => []
        };

        // A membership dictionary with no group dictionaries counts as visible.
        if (memberships.Count == 0)
            return false;

        // Each entry holds whether that member is visible, e.g. [true,false] under /AllOn makes
        // the membership hidden.
        var truths = memberships.Select(g => !IsOff(g, depth + 1)).ToList();
        var policy = dict.GetValueOrDefault<QPdfName>("/P")?.Value ?? "/AnyOn";

        // Each case returns the negation of the policy's visibility test, and an unknown or
        // missing /P is handled as /AnyOn.
        return policy switch
        {
            "/AllOn"  => !truths.All(x => x),
            "/AnyOff" => !truths.Contains(false),
            "/AllOff" => truths.Contains(true),
            _         => !truths.Contains(true),
        };
    }

    /// <summary>
    /// Whether the resource tree references an OFF layer through /Properties or nested forms.
    /// Indirect forms/resources dedupe by id (cycles).
    /// </summary>
    public bool ReachesOff(QPdfDict? resources, HashSet<QPdfObjectId>? seen = null)
    {
        // With no hidden groups the walk is skipped entirely.
        if (resources is null || !Any)
            return false;

        seen ??= new HashSet<QPdfObjectId>();

        // An indirect resource dictionary already visited adds nothing, which ends cycles between
        // forms.
        if (resources.IsIndirect() && !seen.Add(resources.GetId()))
            return false;

        if (resources.GetValueOrDefault<QPdfDict>("/Properties") is { } properties)
        {
            if (properties.GetKeys().Any(k => IsOff(properties.GetKey(k))))
                return true;
        }

        if (resources.GetValueOrDefault<QPdfDict>("/XObject") is not { } xobjects)
            return false;

        foreach (var key in xobjects.GetKeys())
        {
            if (xobjects.GetKey(key) is not QPdfStream form)
                continue;

            if (form.IsIndirect() && !seen.Add(form.GetId()))
                continue;

            var dict = form.GetDict();

            // The /OC entry is checked on every stream here, including images; only forms are then
            // searched further.
            if (IsOff(dict.GetValueOrDefault<QPdfObject>("/OC")) || FormReachesOff(form, seen))
                return true;
        }

        return false;
    }

    /// <summary>Whether a form XObject's resources reach an OFF layer.</summary>
    public bool FormReachesOff(QPdfStream form, HashSet<QPdfObjectId>? seen = null)
    {
        var subtype = form.GetDict().GetValueOrDefault<QPdfName>("/Subtype")?.Value;

        // A missing /Subtype is handled as a form, while /Image or any other subtype stops the
        // search.
        if (subtype is not null and not "/Form")
            return false;

        return ReachesOff(form.GetDict().GetValueOrDefault<QPdfDict>("/Resources"), seen ?? new());
    }

    /// <summary>
    /// Content-op indices inside marked content opened with an OFF /OC property.
    /// </summary>
    public static HashSet<int> HiddenOps(IReadOnlyList<ContentOp> ops, OptionalContent layers, QPdfDict? resources)
    {
        var hidden = new HashSet<int>();

        if (!layers.Any)
            return hidden;

        var properties = resources?.GetValueOrDefault<QPdfDict>("/Properties");
        var frames = new Stack<bool>();  // whether this BDC/BMC opened a hidden region
        var depth = 0;

        for (var i = 0; i < ops.Count; i++)
        {
            var op = ops[i];

            // A BMC, or a BDC that is not /OC with a name operand resolving to a hidden property,
            // still pushes a frame so its EMC pairs correctly.
            if (op.Name is "BDC" or "BMC")
            {
                // non-OC tags are not hidden groups
                var open = op.Name == "BDC"
                    && op.Operands.Count == 2
                    && op.Operands[0].Text == "/OC"
                    && op.Operands[1].Kind == OperandKind.Name
                    && layers.IsOff(properties?.GetValueOrDefault<QPdfDict>(op.Operands[1].Text));

                frames.Push(open);

                if (open)
                    depth++;
            }
            else if (op.Name == "EMC" && frames.Count > 0)
            {
                // An EMC with no open frame is ignored, so unbalanced closers cannot drive depth
                // below zero.
                if (frames.Pop())
                    depth--;
            }
            else if (depth > 0)
            {
                // Marked-content operators are never recorded, e.g. BDC(hidden), Tj, BMC, Tj, EMC,
                // EMC, Tj yields {1,3}.
                hidden.Add(i);
            }
        }

        return hidden;
    }

    /// <summary>Appearance streams of an annotation: /N, /R and /D, directly or per appearance state.</summary>
    public static IEnumerable<QPdfStream> Appearances(QPdfDict annot)
    {
        if (annot.GetValueOrDefault<QPdfDict>("/AP") is not { } ap)
            yield break;

        // Each key may hold one stream or a dictionary of state streams; other values are skipped.
        foreach (var key in new[] { "/N", "/R", "/D" })
        {
            if (ap.GetValueOrDefault<QPdfObject>(key) is QPdfStream stream)
            {
                yield return stream;
                continue;
            }

            if (ap.GetValueOrDefault<QPdfObject>(key) is not QPdfDict appearance_states)
                continue;

            foreach (var state in appearance_states.GetKeys())
                if (appearance_states.GetKey(state) is QPdfStream entry)
                    yield return entry;
        }
    }

    bool Visibility(QPdfArray ve, int depth)
    {
        // An empty array, a non-name first element or excess depth counts as visible.
        if (ve.Length == 0 || ve[0] is not QPdfName policy || depth > 32)
            return true;

        // Nested arrays are evaluated recursively; any other operand is visible unless IsOff
        // reports it hidden.
        var items = ve.Items.Skip(1).Select(o => o is QPdfArray inner ? Visibility(inner, depth + 1) : !IsOff(o, depth + 1)).ToList();

        // On an empty operand list /And gives true, /Or false and /Not false, and an unknown
        // operator counts as visible.
        return policy.Value switch
        {
            "/And" => items.All(x => x),
            "/Or"  => items.Contains(true),
            "/Not" => !items.FirstOrDefault(true),
            _      => true,
        };
    }
}
