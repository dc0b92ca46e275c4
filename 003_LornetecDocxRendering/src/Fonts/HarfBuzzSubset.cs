/*
 * Builds a smaller copy of an OpenType/TrueType font that keeps only the requested glyphs, calling
 * HarfBuzz's native subsetting functions directly next to HarfBuzzSharp's Blob and Face wrappers.
 * Subset fills a native subset input with glyph IDs, flags and two table-tag sets. It then wraps
 * the caller's font bytes as a face without copying them, runs the subset and copies the result
 * into a managed array. Nested finally blocks release every native handle and the pin, whether the
 * call returns or throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Lornetec.Docx.Rendering.Fonts;
internal readonly record struct SubsetFaceReport(
    string Family,
    int Glyphs,
    int OriginalBytes,
    int SubsetBytes);
internal static class HarfBuzzSubset
{
    private const string Library = "libHarfBuzzSharp";
    /// <summary>
    /// Bit flags for hb_subset_input_set_flags. Retaining glyph IDs keeps every kept glyph at its
    /// original number, so IDs already taken from the full font still match the subset font.
    /// </summary>
    private const uint RetainGids = 1u << 1;
    private const uint NotdefOutline = 1u << 6;
    /// <summary>
    /// Selectors for hb_subset_input_set: kind 2 lists tables copied unchanged, and kind 3 lists
    /// tables removed from the output.
    /// </summary>
    private const uint NoSubsetTableTagSet = 2u;
    private const uint DropTableTagSet = 3u;
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern IntPtr hb_subset_input_create_or_fail();
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern void hb_subset_input_destroy(IntPtr input);
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern IntPtr hb_subset_input_glyph_set(IntPtr input);
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern IntPtr hb_subset_input_set(IntPtr input, uint setKind);
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern void hb_subset_input_set_flags(IntPtr input, uint flags);
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern void hb_set_add(IntPtr set, uint value);
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern IntPtr hb_subset_or_fail(IntPtr face, IntPtr input);
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern IntPtr hb_face_reference_blob(IntPtr face);
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern IntPtr hb_blob_get_data(IntPtr blob, out uint length);
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern void hb_blob_destroy(IntPtr blob);
    [global::System.Runtime.InteropServices.DllImport(Library)]
    private static extern void hb_face_destroy(IntPtr face);
    /// <summary>
    /// Packs four ASCII characters big-endian into an OpenType table tag; for example
    /// 'h','e','a','d' gives 0x68656164.
    /// </summary>
    private static uint Tag(char a, char b, char c, char d)
        => ((uint)a << 24) | ((uint)b << 16) | ((uint)c << 8) | d;
    public static byte[] Subset(byte[] sfnt, int faceIndex, IReadOnlyCollection<ushort> glyphs)
    {
        IntPtr input = hb_subset_input_create_or_fail();
        if (input == IntPtr.Zero)
            throw new InvalidOperationException("hb_subset_input_create_or_fail failed");
        try
        {
            IntPtr keep = hb_subset_input_glyph_set(input);
            // Glyph 0 (.notdef) is always kept, even when glyphs is empty. Adding an ID that is
            // already in the set has no effect.
            hb_set_add(keep, 0);
            foreach (var glyph in glyphs)
                hb_set_add(keep, glyph);
            hb_subset_input_set_flags(input, RetainGids | NotdefOutline);
            // These tables are passed through as-is instead of being rewritten by the subsetter.
            foreach (var tag in new[]
            { ('c','m','a','p'),('h','e','a','d'),('h','h','e','a'),
              ('h','m','t','x'),('l','o','c','a'),('m','a','x','p'),
              ('n','a','m','e'),('p','o','s','t') })
            {
                hb_set_add(hb_subset_input_set(input, NoSubsetTableTagSet),
                    Tag(tag.Item1, tag.Item2, tag.Item3, tag.Item4));
            }
            // Removes the digital signature, the bitmap and color-bitmap strike tables, and the
            // TrueType hinting tables.
            foreach (var tag in new[]
                { ('D','S','I','G'),('E','B','D','T'),('E','B','L','C'),
                  ('s','b','i','x'),('C','B','D','T'),('C','B','L','C'),
                  ('f','p','g','m'),('c','v','t',' '),('g','a','s','p') })
            {
                hb_set_add(hb_subset_input_set(input, DropTableTagSet),
                    Tag(tag.Item1, tag.Item2, tag.Item3, tag.Item4));
            }
            IntPtr outputBlob = IntPtr.Zero;
            IntPtr subsetFace = IntPtr.Zero;
            GCHandle pin = default;
            try
            {
                // The blob gets a raw pointer in read-only mode with no release callback, so the
                // array must stay pinned until the face and blob are disposed. Their using scopes
                // end before this finally block frees the pin.
                pin = GCHandle.Alloc(sfnt, GCHandleType.Pinned);
                using var faceBlob = new HarfBuzzSharp.Blob(
                    pin.AddrOfPinnedObject(), sfnt.Length, HarfBuzzSharp.MemoryMode.ReadOnly, null);
                using var face = new HarfBuzzSharp.Face(faceBlob, faceIndex);
                subsetFace = hb_subset_or_fail(face.Handle, input);
                if (subsetFace == IntPtr.Zero) throw new InvalidOperationException("Subset failed");
                // Takes a new reference to the subset face's data, which the finally block
                // releases.
                outputBlob = hb_face_reference_blob(subsetFace);
                if (outputBlob == IntPtr.Zero) throw new InvalidOperationException("Blob failed");
                IntPtr pointer = hb_blob_get_data(outputBlob, out uint length);
                // Copying into a managed array means no native memory is still needed after the
                // handles below are destroyed.
                byte[] result = new byte[length];
                global::System.Runtime.InteropServices.Marshal.Copy(pointer, result, 0, result.Length);
                return result;
            }
            finally
            {
                if (outputBlob != IntPtr.Zero) hb_blob_destroy(outputBlob);
                if (subsetFace != IntPtr.Zero) hb_face_destroy(subsetFace);
                if (pin.IsAllocated) pin.Free();
            }
        }
        finally
        {
            // The input is destroyed last and also runs when face creation or subsetting throws.
            hb_subset_input_destroy(input);
        }
    }
}
