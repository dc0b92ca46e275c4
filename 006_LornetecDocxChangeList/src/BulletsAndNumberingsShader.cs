/*
 * Applies one shading value to every bullet and number in the document. It adds the shading to the
 * run properties of each level of every abstract numbering definition. It also adds it to each
 * level override that carries a level. Finally, it adds it to the style of every RedlineNumbering
 * element under the content part roots.
 */
using System.Linq;
using Lornetec.Docx.Model;
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Styles.Properties;

namespace Lornetec.Docx.ChangeList;

internal static class BulletsAndNumberingsShader
{
    public static void ShadeBulletsAndNumberings(DocxModel document, Shd shd)
    {
        var numberingPart = document.MainDocumentPart.NumberingPart;

        var abstractNumberingDefinitions = numberingPart.AbstractNumberingDefinitions;
        var numberingDefinitions = numberingPart.NumberingDefinitions;

        // Update all abstract (and overridden aka "real") numbering level properties
        foreach (var (key, value) in abstractNumberingDefinitions.ToArray())
        {
            // Entries come from a ToArray snapshot and are written back by key, so the loop never
            // enumerates the collection it changes.
            abstractNumberingDefinitions[key] = value with
            {
                Levels = NumberingLevels.From(value.Levels.Select(lvl => UpdateLevel(lvl, shd)))
            };
        }
        foreach (var (key, value) in numberingDefinitions.ToArray())
        {
            numberingDefinitions[key] = value with
            {
                LevelOverrides = NumberingLevelOverrides.From(value.LevelOverrides.Select(o => UpdateLevelOverride(o, shd)))
            };
        }

        // Update all numbering elements in body
        foreach (var redlineNumbering in document.ContentPartRoots.SelectMany(root => root.Descendants<RedlineNumbering>()).ToArray())
        {
            // The result of WithProperty is assigned back, so each element keeps its identity but
            // carries a new style value.
            redlineNumbering.Style = redlineNumbering.Style.WithProperty(shd);
        }
    }

    private static NumberingLevel UpdateLevel(NumberingLevel level, Shd shd)
        => level with { RunProperties = level.RunProperties.With(shd) };

    /// <summary>
    /// An override whose Level is null is returned unchanged, since it has no run properties to
    /// shade.
    /// </summary>
    private static NumberingLevelOverride UpdateLevelOverride(NumberingLevelOverride levelOverride, Shd shd)
        => levelOverride.Level is { } lvl ? levelOverride with { Level = UpdateLevel(lvl, shd) } : levelOverride;
}
