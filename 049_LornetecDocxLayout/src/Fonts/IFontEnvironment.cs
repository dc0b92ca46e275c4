using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Fonts;

// The injection point for machine-variable font state: how families resolve to
// typefaces, and, through the metrics provider and shaper, how text is measured.
public interface IFontEnvironment
{
    // Resolve the requested family to a typeface. The resolved face may be
    // substituted; callers detect the substitution by comparing the resolved
    // family name against the requested one.
    ResolvedFont Resolve(string family, bool bold, bool italic);

    // Codepoint-aware resolution: the request is resolved against the codepoint it
    // has to draw. The default delegates to the family-only path.
    ResolvedFont ResolveForCharacter(string family, bool bold, bool italic, int codepoint) =>
        Resolve(family, bold, italic);

    // The family-literal resolution, with no codepoint vetting.
    internal ResolvedFont ResolveInstalled(string family, bool bold, bool italic);

    // Metrics backend; internal because the metrics surface speaks internal types.
    internal IFontMetricsProvider Metrics { get; }

    // Text-shaping backend, internal for the same reason.
    internal ITextShaper Shaper { get; }
}
