/*
 * Result of resolving one section's header or footer: the relationship id, whether an earlier
 * section supplied it, and whether a Default reference stood in for the requested type.
 */
using Lornetec.Docx.Format;
using Lornetec.Docx.Model.Runners;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Runners;

internal record EffectiveReference(string Reference, bool Inherited, bool Fallback, RunnerType RunnerType)
{
    public static EffectiveReference EmptyReference => new EffectiveReference(null, false, false, null);
}
