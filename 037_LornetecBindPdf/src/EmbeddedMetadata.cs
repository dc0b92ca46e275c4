using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lornetec.Bind.Pdf;

/// <summary>
/// Marker-structure walker for JPEG / JP2 image streams.
/// </summary>
internal static class EmbeddedMetadata
{
	// JP2 / JPX top-level box types that are kept; any other top-level box is metadata.
	static readonly HashSet<string> sJp2Kept = new()
	{
		"jP  ", "ftyp", "rreq", // file-level header boxes
		"jp2h", "jp2c", "jpch", "jplh", // container boxes
	};

	// jp2h sub-box types that are kept; any other sub-box is metadata.
	static readonly HashSet<string> sJp2hKept = new()
	{
		"ihdr", "bpcc", "colr", "pclr", "cmap", "cdef", "res ",
	};

	// Bytes that may pad a JPEG after its EOI without being metadata.
	static readonly SearchValues<byte> sPadBytes = SearchValues.Create(new byte[] { 0xFF, 0x00, 0x0D, 0x0A });

	/// <summary>The names of the metadata parts of the stream.</summary>
	public static List<string> Residue(byte[] data, bool dct)
	{
		return GetParts(data, dct)
		       .Where(p => p.Metadata)
		       .Select(p => p.Name)
		       .Distinct()
		       .ToList();
	}

	/// <summary>
	/// The stream reduced to its image data: without APP segments and metadata for JPEG, and only the
	/// codestream for JP2/JPX.
	/// </summary>
	public static byte[] Normalized(byte[] data, bool dct)
	{
		using MemoryStream stream = new MemoryStream();

		// For JPEG, every APP segment is dropped, including the kept JFIF and Adobe ones.
		foreach (Part part in GetParts(data, dct).Where(p =>
			         dct ? !p.Metadata && !p.Name.StartsWith("APP", StringComparison.Ordinal) : p.Name == "codestream"))
		{
			stream.Write(data, part.Start, part.End - part.Start);
		}

		// If no part was written, the input is returned instead of an empty array.
		return stream.Length > 0 ? stream.ToArray() : data;
	}

	/// <summary>The JPEG without COM segments, with oversized Adobe APP14 segments cut to their 12-byte core.</summary>
	public static byte[] Trimmed(byte[] data)
	{
		List<Part> parts = GetParts(data, true);

		if (!parts.Any(p => p.Name == "COM" || IsAdobe(p)))
		{
			return data;
		}

		using MemoryStream stream = new MemoryStream();

		foreach (Part part in parts.Where(p => p.Name != "COM"))
		{
			if (IsAdobe(part))
			{
				stream.Write([0xFF, 0xEE, 0, 14, .. data.AsSpan(part.Start + 4, 12)]);
			}
			else
			{
				stream.Write(data, part.Start, part.End - part.Start);
			}
		}

		return stream.ToArray();

		// Only segments longer than 16 bytes (4 header bytes plus 12 payload bytes) match. An
		// exact 12-byte Adobe payload is already named "APP14 Adobe" and kept as is.
		bool IsAdobe(Part p) =>
			p.Name == "APP14" && p.End - p.Start > 16 && data.AsSpan(p.Start + 4).StartsWith("Adobe"u8);
	}

	// Removes the metadata from the stream.  Where the walker cannot read the stream
	// in full, or the metadata cannot be removed, the data comes back unchanged with
	// the names of what stands in the way.
	public static (byte[] Data, List<string> Names) Cut(byte[] data, bool dct)
	{
		return dct ? CutJpeg(data) : CutJp2(data);
	}

	static (byte[] Data, List<string> Names) CutJpeg(byte[] data)
	{
		List<Part> parts = GetParts(data, true);

		// Any unreadable structure returns the input unchanged, together with these names.
		List<string> structural = parts.Where(p => p.Metadata && (p.Name is "not a JPEG" or "truncated" or "stray bytes")).Select(p => p.Name).Distinct().ToList();

		if (structural.Count > 0)
		{
			return (data, structural);
		}

		if (!parts.Any(p => p.Metadata))
		{
			return (data, []);
		}

		using MemoryStream stream = new MemoryStream();

		foreach (Part part in parts)
		{
			if (!part.Metadata)
			{
				stream.Write(data, part.Start, part.End - part.Start);
			}
			else if (IsAdobe(part))
			{
				// An oversized Adobe APP14 is rewritten with length 14, which is the 2 length
				// bytes plus the first 12 payload bytes.
				stream.Write([0xFF, 0xEE, 0, 14, .. data.AsSpan(part.Start + 4, 12)]);
			}
		}

		return (stream.ToArray(), []);

		bool IsAdobe(Part p) =>
			p.Name == "APP14" && p.End - p.Start > 16 && data.AsSpan(p.Start + 4).StartsWith("Adobe"u8);
	}

	static (byte[] Data, List<string> Names) CutJp2(byte[] data)
	{
		// A bare codestream is left as it is; its COM segments are reported.
		if (data is [0xFF, 0x4F, ..])
		{
			List<string> names = FromCodestream(data, 0, data.Length, "codestream").Any(p => p.Metadata)
				? ["codestream COM"]
				: [];

			return (data, names);
		}

		// Neither a JP2 file nor a codestream.
		if (Jp2(data) is [{ } box] && box.Name == "not a JP2 or codestream")
		{
			return (data, [box.Name]);
		}

		bool boxTruncated = false;
		using MemoryStream stream = new MemoryStream();

		foreach ((string name, int start, int payload, int end) in BoxParts(data, 0, data.Length))
		{
			if (name == "truncated")
			{
				return (data, ["truncated"]);
			}

			// COM segments inside the jp2c would need the codestream itself rewritten, so their
			// presence leaves the file unchanged.
			if (name == "jp2c" && FromCodestream(data, payload, end, "codestream").Any(p => p.Metadata))
			{
				return (data, ["codestream COM"]);
			}

			if (name == "jp2h")
			{
				// Rebuild the jp2h from its kept sub-boxes only.
				List<(string Name, int Start, int Payload, int End)> subs = BoxParts(data, payload, end).ToList();

				if (subs.Any(s => s.Name == "truncated"))
				{
					return (data, ["truncated"]);
				}

				List<(string Name, int Start, int Payload, int End)> kept = subs.Where(s => sJp2hKept.Contains(s.Name)).ToList();
				boxTruncated |= kept.Count < subs.Count;

				byte[] header = new byte[8];
				// The rebuilt jp2h always uses the 8-byte header form. Kept ihdr (22 bytes) and
				// colr (15 bytes) give a length of 8 + 37 = 45.
				BinaryPrimitives.WriteUInt32BigEndian(header, (uint)(8 + kept.Sum(s => s.End - s.Start)));
				"jp2h"u8.CopyTo(header.AsSpan(4));
				stream.Write(header);

				foreach ((_, int s, _, int e) in kept)
				{
					stream.Write(data, s, e - s);
				}

				continue;
			}

			if (sJp2Kept.Contains(name))
			{
				stream.Write(data, start, end - start);
			}
			else
			{
				boxTruncated = true;
			}
		}

		// Set whenever a top-level box or jp2h sub-box is dropped; if nothing was dropped, the
		// original array comes back.
		return (boxTruncated ? stream.ToArray() : data, []);
	}

	/// <summary>Whether the JPEG has an Adobe APP14 segment.</summary>
	public static bool HasAdobe(byte[] data)
	{
		// StartsWith matches both "APP14" and "APP14 Adobe", so both exact-size and oversized
		// Adobe segments count.
		return GetParts(data, true).Any(p =>
			p.Name.StartsWith("APP14", StringComparison.Ordinal) && data.AsSpan(p.Start + 4).StartsWith("Adobe"u8));
	}

	static List<Part> GetParts(byte[] data, bool dct)
	{
		if (dct)
		{
			return Jpeg(data);
		}

		return data is [0xFF, 0x4F, ..]
			? FromCodestream(data, 0, data.Length, "codestream")
			: Jp2(data);
	}

	sealed record Part(string Name, int Start, int End, bool Metadata);

	static List<Part> Jpeg(byte[] data)
	{
		List<Part> parts = [];

		if (data is not [0xFF, 0xD8, ..])
		{
			return [new Part("not a JPEG", 0, data.Length, true)];
		}

		parts.Add(new Part("SOI", 0, 2, false));
		int pos = 2;

		while (true)
		{
			// Fill bytes may precede markers.

			while (pos + 1 < data.Length && data[pos] == 0xFF && data[pos + 1] == 0xFF)
			{
				pos++;
			}

			if (pos + 1 >= data.Length)
			{
				// A data end exactly at pos gives no "truncated" part even though no EOI was seen.
				// A single leftover byte does give one.
				if (pos < data.Length)
				{
					parts.Add(new Part("truncated", pos, data.Length, true));
				}

				return parts;
			}

			if (data[pos] != 0xFF)
			{
				parts.Add(new Part("stray bytes", pos, data.Length, true));

				return parts;
			}

			byte marker = data[pos + 1];

			if (marker == 0xD9)
			{
				parts.Add(new Part("EOI", pos, pos + 2, false));
				int after = pos + 2;

				// Trailing bytes are reported only if something other than 0xFF, 0x00, CR or LF
				// follows the EOI.
				if (data.AsSpan(after).IndexOfAnyExcept(sPadBytes) >= 0)
				{
					parts.Add(new Part("after EOI", after, data.Length, true));
				}

				return parts;
			}

			// RST markers and 0x01 carry no length field, so only their two marker bytes are
			// stepped over.
			if (marker is >= 0xD0 and <= 0xD7 or 0x01)
			{
				parts.Add(new Part("RST", pos, pos + 2, false));
				pos += 2;

				continue;
			}

			// The length field counts its own two bytes, so a value below 2 cannot be valid.
			if (pos + 4 > data.Length || BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(pos + 2)) < 2 ||
			    pos + 2 + BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(pos + 2)) > data.Length)
			{
				parts.Add(new Part("truncated", pos, data.Length, true));

				return parts;
			}

			int segmentEnd = pos + 2 + BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(pos + 2));
			ReadOnlySpan<byte> payload = data.AsSpan(pos + 4, segmentEnd - pos - 4);
			parts.Add(marker switch
			{
				0xE0 when payload is [0x4A, 0x46, 0x49, 0x46, 0, _, _, _, _, _, _, _, 0, 0] => new Part("APP0 JFIF", pos, segmentEnd, false),
				0xEE when payload.Length == 12 && payload.StartsWith("Adobe"u8) => new Part("APP14 Adobe", pos, segmentEnd, false),
				>= 0xE0 and <= 0xEF => new Part($"APP{marker - 0xE0}", pos, segmentEnd, true),
				0xFE => new Part("COM", pos, segmentEnd, true),
				>= 0xF0 and <= 0xFD => new Part($"JPG{marker - 0xF0}", pos, segmentEnd, true),
				_ => new Part($"marker {marker:X2}", pos, segmentEnd, false),
			});

			pos = segmentEnd;

			// A scan's entropy-coded data runs to the next marker that is not an RST:
			// 0xFF 0x00 is a stuffed byte and 0xFF 0xFF is fill.
			if (marker == 0xDA)
			{
				int scan = pos;

				// Stops at the first 0xFF followed by a byte that is neither an RST, a stuffed
				// 0x00 nor fill. If no such marker exists, the scan runs to the end of the data.
				while (scan + 1 < data.Length && !(data[scan] == 0xFF &&
				                                   data[scan + 1] is not (>= 0xD0 and <= 0xD7 or 0x00 or 0xFF)))
				{
					scan++;
				}

				if (scan + 1 >= data.Length)
				{
					scan = data.Length;
				}

				parts.Add(new Part("scan", pos, scan, false));
				pos = scan;
			}
		}
	}

	static List<Part> Jp2(byte[] data)
	{
		List<Part> parts = [];

		// A JP2 file starts with its 12-byte signature box.

		if (data.Length < 12 || BinaryPrimitives.ReadUInt32BigEndian(data) != 12
		    || Encoding.Latin1.GetString(data, 4, 4) != "jP  ")
		{
			return [new Part("not a JP2 or codestream", 0, data.Length, true)];
		}

		foreach ((string name, int start, int payload, int end) in BoxParts(data, 0, data.Length))
		{
			if (name == "jp2c")
			{
				parts.AddRange(FromCodestream(data, payload, end, "codestream"));
			}
			else if (name == "jp2h")
			{
				parts.AddRange(BoxParts(data, payload, end)
				       .Select(b => new Part("jp2h/" + b.Name.Trim(), b.Start, b.End,
					       !sJp2hKept.Contains(b.Name))));
			}
			else
			{
				parts.Add(new Part(name.Trim() + " box", start, end, !sJp2Kept.Contains(name)));
			}
		}

		return parts;
	}

	static IEnumerable<(string Name, int Start, int Payload, int End)> BoxParts(byte[] data, int from, int to)
	{
		int pos = from;

		while (pos < to)
		{
			if (pos + 8 > to)
			{
				yield return ("truncated", pos, to, to);

				yield break;
			}

			long length = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(pos));
			string name = Encoding.Latin1.GetString(data, pos + 4, 4);
			int header = 8;

			// A length of 1 means a 64-bit XLBox follows, and 0 means that the box
			// extends to the end of the data.

			if (length == 1 && pos + 16 <= to)
			{
				long extended = (long)BinaryPrimitives.ReadUInt64BigEndian(data.AsSpan(pos + 8));
				header = 16;
				length = extended;
			}
			else if (length == 0)
			{
				length = to - pos;
			}

			// This check also rejects an XLBox above long.MaxValue, which reads as negative, so
			// the int casts below always fit.
			if (length < header || pos + length > to)
			{
				yield return ("truncated", pos, to, to);

				yield break;
			}

			yield return (name, pos, pos + header, (int)(pos + length));

			pos += (int)length;
		}
	}

	static List<Part> FromCodestream(byte[] data, int start, int end, string name)
	{
		List<Part> parts = [];
		// Skips the two SOC bytes.
		int pos = start + 2;

		while (pos + 4 <= end)
		{
			ushort marker = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(pos));

			// Parsing stops at the first SOD or EOC.
			if (marker is 0xFF93 or 0xFFD9)
			{
				break;
			}

			ushort length = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(pos + 2));

			if (marker == 0xFF64)
			{
				parts.Add(new Part("codestream COM", pos, Math.Min(end, pos + 2 + length), true));
			}

			// A tile-part (SOT): record the COM segments in its header, then step over it by its Psot.

			if (marker == 0xFF90 && pos + 10 <= end)
			{
				int tilePart = pos;
				// Psot sits after the SOT marker, Lsot and Isot, and counts from the SOT marker's
				// first byte.
				uint psot = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(pos + 6));
				int next = pos + 2 + length;

				while (next + 4 <= end && BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(next)) != 0xFF93)
				{
					ushort marker2 = BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(next + 2));

					if (BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(next)) == 0xFF64)
					{
						parts.Add(new Part("codestream COM", next, Math.Min(end, next + 2 + marker2), true));
					}

					next += 2 + marker2;
				}

				// A Psot of 0 means the tile-part runs to the end of the codestream.
				if (psot == 0)
				{
					break;
				}

				pos = (int)Math.Min(end, tilePart + psot);
			}
			else
			{
				pos += 2 + length;
			}
		}

		// The whole codestream comes first as a kept part. Its COM segments follow as metadata, so
		// Normalized keeps only the first.
		return [new Part(name, start, end, false), .. parts];
	}
}
