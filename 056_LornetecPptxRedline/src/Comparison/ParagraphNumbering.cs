/*
 * Works out, once per paragraph collection, each paragraph's bullet marker and, for numbered
 * bullets, its running number. The constructor walks the paragraphs in order over their effective
 * formats and stores one entry per paragraph in a list, which the indexer reads by paragraph
 * position.
 */
using Aspose.Slides;
using Lornetec.Utilities.NetStandard.Collections;
using System;
using System.Collections.Generic;

#nullable enable

namespace Lornetec.Pptx.Redline.Comparison;

internal record ParagraphNumbering(string? Marker, int? Index);

internal class ParagraphNumberingCache(IParagraphCollection collection) {
    private readonly List<ParagraphNumbering> numberings = GetParagraphNumberings(collection);

    public ParagraphNumbering this[int index] => this.numberings[index];

    private static List<ParagraphNumbering> GetParagraphNumberings(IParagraphCollection collection) {
        var numberings = new List<ParagraphNumbering>(collection.Count);
        var numberedIndices = new DefaultDictionary<Key, int>();
        Key? previousKey = null;
        foreach (var paragraph in collection) {
            var format = paragraph.ParagraphFormat.GetEffective();
            // Key is a record and compares by value, so two paragraphs share a counter only when
            // both the numbered style and the depth match.
            var key = new Key(format.Bullet.NumberedBulletStyle, (int) format.Depth);
            var marker = GetActualMarker(format);

            if (format.Bullet.Type != BulletType.Numbered) {
                numberings.Add(new ParagraphNumbering(marker, null));
            }
            else {
                // Numbering restarts at 1 whenever style or depth differs from the paragraph just
                // before, or that paragraph is not numbered; e.g. 1, 2, symbol bullet, then 1 again.
                var keyCount = previousKey is null || key != previousKey ? 1 : numberedIndices[key] + 1;
                numberings.Add(new ParagraphNumbering(marker, keyCount));
                numberedIndices[key] = keyCount;
            }

            // Clearing the key after a paragraph that is not numbered makes the next numbered
            // paragraph restart at 1.
            previousKey = format.Bullet.Type == BulletType.Numbered ? key : null;
        }

        return numberings;
    }

    private static string? GetActualMarker(IParagraphFormatEffectiveData effective) {
        var bullet = effective.Bullet;

        // The marker is the symbol character, the rendered number text for numbered bullets, or
        // null when there is no bullet.
        return bullet.Type switch {
            BulletType.Symbol => bullet.Char.ToString(),
            BulletType.Numbered => bullet.ActualBulletValue,
            _ => null,
        };
    }

    private record Key(NumberedBulletStyle Style, int Depth);
}
