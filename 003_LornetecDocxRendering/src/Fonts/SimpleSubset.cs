/*
 * Builds a font subset by handing the font bytes and glyph ids to native HarfBuzz calls, then
 * copies the result into a managed array. Create pins the sfnt array so a read-only HarfBuzz blob
 * can read it in place, fills the subset input's glyph set, runs the subsetter and reads back the
 * subset face's bytes. Native handles are released in the finally block in reverse order of
 * creation.
 */
using System.Runtime.InteropServices;

namespace Lornetec.Docx.Rendering.Fonts;

/// <summary>
/// Packs a font down to the glyphs a document draws, through HarfBuzz's subsetter (hb-subset in
/// the HarfBuzzSharp native library). Glyph ids are retained so positioned glyph runs stay valid
/// against the subset; hinting tables are dropped. Returns null when the subsetter declines.
/// </summary>
internal static class SimpleSubset
{
    private const string Library = "libHarfBuzzSharp";
    /// <summary>
    /// Flag bits for hb_subset_input_set_flags, matching HarfBuzz's retain-gids (bit 1) and
    /// notdef-outline (bit 6) flags.
    /// </summary>
    private const uint RetainGids = 1u << 1;
    private const uint NotdefOutline = 1u << 6;

    [DllImport(Library)] private static extern IntPtr hb_subset_input_create_or_fail();
    [DllImport(Library)] private static extern void hb_subset_input_destroy(IntPtr input);
    [DllImport(Library)] private static extern IntPtr hb_subset_input_glyph_set(IntPtr input);
    [DllImport(Library)] private static extern void hb_subset_input_set_flags(IntPtr input, uint flags);
    [DllImport(Library)] private static extern void hb_set_add(IntPtr set, uint value);
    [DllImport(Library)] private static extern IntPtr hb_subset_or_fail(IntPtr face, IntPtr input);
    [DllImport(Library)] private static extern IntPtr hb_face_reference_blob(IntPtr face);
    [DllImport(Library)] private static extern IntPtr hb_blob_get_data(IntPtr blob, out uint length);
    [DllImport(Library)] private static extern void hb_blob_destroy(IntPtr blob);
    [DllImport(Library)] private static extern void hb_face_destroy(IntPtr face);

    public static byte[]? Create(byte[] sfnt, int faceIndex, IEnumerable<ushort> glyphs)
    {
        IntPtr input = hb_subset_input_create_or_fail();
        if (input == IntPtr.Zero)
        {
            return null;
        }

        // The blob below points straight at this array and has no release callback, so the pin
        // must outlive the face and the subset run.
        GCHandle pin = GCHandle.Alloc(sfnt, GCHandleType.Pinned);
        IntPtr subsetFace = IntPtr.Zero;
        IntPtr blob = IntPtr.Zero;
        try
        {
            // The glyph set belongs to the input and is freed with it, so it is not destroyed
            // here. Duplicate glyph ids are harmless because it is a set.
            IntPtr keep = hb_subset_input_glyph_set(input);
            // Glyph 0 (.notdef) is always kept.
            hb_set_add(keep, 0);
            foreach (var glyph in glyphs)
            {
                hb_set_add(keep, glyph);
            }

            hb_subset_input_set_flags(input, RetainGids | NotdefOutline);
            // These using declarations dispose at the end of the try block, before the finally
            // block frees the pin.
            using var faceBlob = new HarfBuzzSharp.Blob(pin.AddrOfPinnedObject(), sfnt.Length, HarfBuzzSharp.MemoryMode.ReadOnly, null);
            using var face = new HarfBuzzSharp.Face(faceBlob, faceIndex);
            subsetFace = hb_subset_or_fail(face.Handle, input);
            if (subsetFace == IntPtr.Zero)
            {
                return null;
            }

            // The data pointer is valid only while this blob reference lives, so the bytes are
            // copied out before the finally block destroys it. An empty blob counts as failure.
            blob = hb_face_reference_blob(subsetFace);
            IntPtr data = hb_blob_get_data(blob, out uint length);
            if (data == IntPtr.Zero || length == 0)
            {
                return null;
            }

            var result = new byte[length];
            Marshal.Copy(data, result, 0, result.Length);
            return result;
        }
        finally
        {
            if (blob != IntPtr.Zero) hb_blob_destroy(blob);
            if (subsetFace != IntPtr.Zero) hb_face_destroy(subsetFace);
            pin.Free();
            hb_subset_input_destroy(input);
        }
    }
}
