using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>The first EMF record: the header.</summary>
/// <remarks>
/// Per spec: <c>HeaderSignature</c> ("Signature ID used to identify an
/// EMF") is the constant <c>0x464D4520</c>, and <c>HeaderBytes</c> is "Size in
/// bytes of the EMF file".
///
/// The rest is included because drawing needs it: <c>Bounds</c> and
/// <c>Device</c> give the frame, <c>Frame</c> and <c>Millimeters</c> give
/// the physical size, and <c>OpenGL</c> tells us whether OpenGL records are
/// to be expected. The pixel format's size and offset at 88..96 are not
/// kept: together with the description's offset they only tell where the
/// header's own fields end, and so whether the OpenGL flag and the
/// micrometer size are present.
/// </remarks>
internal readonly record struct EmfHeader : IEquatable<EmfHeader> {
    /// <summary>The four bytes the header carries to identify an EMF file.</summary>
    public const uint Signature = 0x464D4520;

    /// <summary>The smallest size a valid header reports.</summary>
    public const int BaseSize = 88;

    /// <summary>No <c>ENHMETAHEADER</c> at the front of the data.</summary>
    public const string NotEmf = "emf-not-a-header";
    /// <summary>Not enough bytes for the 88 a header reports.</summary>
    public const string TooShort = "emf-header-short";
    /// <summary>The bytes are not the <c>' EMF'</c> signature.</summary>
    public const string BadSignature = "emf-bad-signature";
    /// <summary>The header reports more bytes than the buffer holds.</summary>
    public const string Overrun = "emf-header-overrun";

    public EmfHeader(
        int RecordSize, RectL Bounds, RectL Frame, uint Version, uint Bytes,
        uint Records, ushort Handles, uint DescriptionChars,
        uint DescriptionOffset, uint PaletteEntries, SizeL Device,
        SizeL Millimeters, bool OpenGL, SizeL? Micrometers) {

        this.RecordSize = RecordSize;
        this.Bounds = Bounds;
        this.Frame = Frame;
        this.Version = Version;
        this.Bytes = Bytes;
        this.Records = Records;
        this.Handles = Handles;
        this.DescriptionChars = DescriptionChars;
        this.DescriptionOffset = DescriptionOffset;
        this.PaletteEntries = PaletteEntries;
        this.Device = Device;
        this.Millimeters = Millimeters;
        this.OpenGL = OpenGL;
        this.Micrometers = Micrometers;
    }

    /// <summary>Bytes the header record itself occupies.</summary>
    public int RecordSize { get; init; }
    /// <summary>The bounding box drawing actually falls in, in logical units.</summary>
    public RectL Bounds { get; init; }
    /// <summary>The bounding box the picture is meant to be shown in, in .01 mm.</summary>
    public RectL Frame { get; init; }
    /// <summary>The version of the EMF specification the file follows.</summary>
    public uint Version { get; init; }
    /// <summary>The size of the whole file, including the header, in bytes.</summary>
    public uint Bytes { get; init; }
    /// <summary>The number of records in the whole file, including the header.</summary>
    public uint Records { get; init; }
    /// <summary>The number of objects in the table the handles index. Includes an unused slot 0.</summary>
    public ushort Handles { get; init; }
    /// <summary>The length, in UTF-16 characters, of the optional description.</summary>
    public uint DescriptionChars { get; init; }
    /// <summary>Where the description begins. Only meaningful when <see cref="DescriptionInRange"/> holds.</summary>
    public uint DescriptionOffset { get; init; }
    /// <summary>The number of entries in the original logical palette, for a 256-color metafile. Zero means the default palette.</summary>
    public uint PaletteEntries { get; init; }
    /// <summary>The number of pixels of the reference device, horizontally and vertically.</summary>
    public SizeL Device { get; init; }
    /// <summary>The physical size of the reference device, in millimeters.</summary>
    public SizeL Millimeters { get; init; }
    /// <summary>Whether the file contains OpenGL records.</summary>
    public bool OpenGL { get; init; }
    /// <summary>
    /// The physical size of the reference device, in micrometers, when
    /// defined. Per MS-EMF Section 2.3.4.2, only present when the header's
    /// own fields reach 108 bytes.
    /// </summary>
    public SizeL? Micrometers { get; init; }

    /// <summary>Whether <paramref name="data"/> could begin with a valid header.</summary>
    /// <remarks>
    /// Checks a record type of <c>EMR_HEADER</c> and <c>' EMF'</c> at offset
    /// 40. Allocation-free, and only those two fields, so a viewer can sniff
    /// before paying for a full parse.
    /// </remarks>
    public static bool Sniff(ReadOnlySpan<byte> data) =>
        data.Length >= 2 * sizeof(uint) + RectL.Size + RectL.Size + sizeof(uint)
        && Le.U32(data, 0) == (uint)EmfRecordType.Header
        && Le.U32(data, 40) == Signature;

    /// <summary>
    /// Reads the header at the start of <paramref name="data"/>.
    /// </summary>
    /// <remarks>
    /// Returns <c>null</c> on success and a stable <c>emf-*</c> code
    /// otherwise, leaving <paramref name="header"/> unspecified.
    ///
    /// The fixed fields up to offset 88 are read once the declared size is
    /// known to be at least 88 and within the data. The header's own fields
    /// end at the declared size, or earlier where the description or the
    /// pixel format starts inside it. The OpenGL flag at 96 is read only when
    /// those fields reach 100 bytes, the Micrometers pair at 100 only when
    /// they reach 108.
    ///
    /// A header larger than the data that holds it is refused rather than
    /// clamped, because every later question (the description, the record
    /// walk) is asked relative to that size.
    /// </remarks>
    public static string? TryParse(ReadOnlySpan<byte> data, out EmfHeader header) {
        // Every path that returns a code leaves the header at its default, so a caller that
        // ignores the result sees zeroes rather than half-filled fields.
        header = default;

        // Eight bytes are enough to read the type and the size. Anything shorter, or with a type
        // other than EMR_HEADER, is not refused as damaged but is reported as not being an EMF at
        // all.
        if (data.Length < 2 * sizeof(uint)
            || Le.U32(data, 0) != (uint)EmfRecordType.Header) return NotEmf;

        var declared = Le.U32(data, 4);

        // Both limits are checked here because the fixed reads below reach offset 88 whatever the
        // declared size is. A declared size of 80 in a 200-byte buffer is refused here, and so is
        // a declared 88 in a 60-byte buffer.
        if (declared < BaseSize || data.Length < BaseSize) return TooShort;
        // This comes before the signature check. A header that is too large is reported as an
        // overrun even when its signature is also wrong.
        if (declared > (uint)data.Length) return Overrun;
        if (Le.U32(data, 40) != Signature) return BadSignature;

        // The optional fields are judged by where the header's own fields end, not by the declared
        // size. A declared 108 whose description starts at 100 gives the OpenGL flag but not the
        // micrometer pair.
        var fieldsEnd = HeaderFieldsSize(data, declared);
        var hasOpenGl = fieldsEnd >= 100;
        var hasMicro = fieldsEnd >= 108;
        // The size kept is the declared one, not where the fields end. The description range check
        // and the record walk both measure against the whole record.
        var size = declared;

        var bounds = RectL.Read(data, 8);
        var frame = RectL.Read(data, 24);

        var version = Le.U32(data, 44);
        var bytes = Le.U32(data, 48);
        var records = Le.U32(data, 52);
        // Handles is a 16-bit field. The two bytes after it are skipped, so the next field starts
        // at 60, not 58.
        var handles = Le.U16(data, 56);
        // Reserved at 58..60.
        var descChars = Le.U32(data, 60);
        var descOffset = Le.U32(data, 64);
        var palette = Le.U32(data, 68);

        var device = SizeL.Read(data, 72);
        var millimeters = SizeL.Read(data, 80);
        // Any non-zero value counts as true, not only 1.
        var openGl = hasOpenGl && Le.U32(data, 96) != 0;
        SizeL? micrometers = !hasMicro
            ? null
            : SizeL.Read(data, 100);

        // The cast cannot go negative, because declared was already shown to be no larger than
        // data.Length, which is an int.
        header = new EmfHeader((int)size, bounds, frame, version,
            bytes, records, handles,
            descChars, descOffset,
            palette, device, millimeters, openGl,
            micrometers);
        return null;
    }

    /// <summary>
    /// Where the header's own fields end.
    ///
    /// Starts with the declared size. A description that starts at or after
    /// offset 88 and fits within the declared size ends the fields where it
    /// starts. Where the fields then reach 100 bytes, a pixel format that
    /// starts at or after offset 100, fits within the declared size and
    /// starts earlier still ends them there instead.
    /// </summary>
    private static uint HeaderFieldsSize(ReadOnlySpan<byte> data, uint declared) {
        // Starting from the declared size means a header with no usable description or pixel
        // format keeps every byte it declares.
        var chosen = declared;

        var descChars = Le.U32(data, 60);
        var descOffset = Le.U32(data, 64);
        // The offset is widened to ulong before adding, so a huge offset or character count cannot
        // wrap round to a small sum and pass. For example, an offset of 0xFFFFFFF0 with 16
        // characters comes to 0x100000010, which is greater than any declared size.
        if (descOffset >= BaseSize && descOffset + (ulong)descChars * 2 <= declared)
            chosen = descOffset;

        // The pixel-format pair at 88 and 92 is only read when the fields already reach 100. Below
        // that, those bytes may belong to the description.
        if (chosen >= 100) {
            var pixelFormatSize = Le.U32(data, BaseSize);
            var pixelFormatOffset = Le.U32(data, BaseSize + 4);
            // The pixel format can only pull the end earlier, never later. A description at 100
            // and a pixel format at 104 leave the end at 100.
            if (pixelFormatOffset >= 100
                && pixelFormatOffset + (ulong)pixelFormatSize <= declared
                && pixelFormatOffset < chosen) {
                chosen = pixelFormatOffset;
            }
        }
        return chosen;
    }

    /// <summary>Whether the description fits within the recorded size.</summary>
    public bool DescriptionInRange =>
        DescriptionChars == 0 || Le.InRange(DescriptionOffset, DescriptionChars * 2L, RecordSize);

    /// <summary>The description text, or an empty span when there is none.</summary>
    public ReadOnlySpan<char> Description(ReadOnlySpan<byte> data) =>
        DescriptionChars == 0 || !DescriptionInRange
            ? default
            : System.Runtime.InteropServices.MemoryMarshal.Cast<byte, char>(
                data.Slice((int)DescriptionOffset, (int)DescriptionChars * 2));

    /// <summary>Spells the header out field by field.</summary>
    public void Deconstruct(
        out int RecordSize, out RectL Bounds, out RectL Frame, out uint Version,
        out uint Bytes, out uint Records, out ushort Handles,
        out uint DescriptionChars, out uint DescriptionOffset,
        out uint PaletteEntries, out SizeL Device, out SizeL Millimeters,
        out bool OpenGL, out SizeL? Micrometers) {

        // The parameter names shadow the properties, so this. is what tells the two apart. Without
        // it, each out parameter would be assigned to itself.
        RecordSize = this.RecordSize;
        Bounds = this.Bounds;
        Frame = this.Frame;
        Version = this.Version;
        Bytes = this.Bytes;
        Records = this.Records;
        Handles = this.Handles;
        DescriptionChars = this.DescriptionChars;
        DescriptionOffset = this.DescriptionOffset;
        PaletteEntries = this.PaletteEntries;
        Device = this.Device;
        Millimeters = this.Millimeters;
        OpenGL = this.OpenGL;
        Micrometers = this.Micrometers;
    }
}
