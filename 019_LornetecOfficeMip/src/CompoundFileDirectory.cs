using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Lornetec.Office.Mip
{
    /// <summary>
    /// Reads entry names out of a whole OLE compound binary file directly, without going
    /// through OPC or the OS encrypted-package layer.
    /// </summary>
    /// <remarks>
    /// Reads only the header, FAT, and directory — never the stream data itself,
    /// which can be megabytes. A hostile header cannot force work: sector indices come off the
    /// wire and are validated before any seek, every chain walk carries a step bound, and the
    /// scan has a hard entry ceiling. Anything unrecognised simply yields no names; this is a
    /// sniffer, not an extractor.
    /// </remarks>
    internal static class CompoundFileDirectory
    {
        /// <summary>The OLE compound file signature.</summary>
        private static ReadOnlySpan<byte> CompoundFileMagic => new byte[]
        {
            0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1
        };

        /// <summary>The highest regular sector number; anything above it is a marker.</summary>
        private const uint MaxRegularSector = 0xFFFFFFFA;

        public static bool HasMagic(ReadOnlySpan<byte> header)
        {
            return header.StartsWith(CompoundFileMagic);
        }

        /// <summary>Upper bound on FAT sectors adopted from the header's DIFAT array.</summary>
        private const int MaxDirectorySectors = 16_384;

        /// <summary>Upper bound on directory entries inspected before giving up.</summary>
        private const int MaxEntries = 65_536;

        /// <summary>
        /// Returns the directory entry names, or <c>null</c> when the data does not parse.
        /// </summary>
        public static HashSet<string> TryReadEntryNames(Stream stream)
        {
            // Only the fixed 512-byte header is read up front; every later read is a sector
            // addressed through the FAT or DIFAT.
            var header = new byte[512];
            stream.Position = 0;

            if (!ReadExactly(stream, header) || !HasMagic(header))
            {
                return null;
            }

            // The sector shift selects the sector size: 9 gives 512-byte sectors and 12 gives
            // 4096. Any other value is rejected, so the later shift and the buffer size both stay
            // small.
            int sectorShift = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(30));
            if (sectorShift is not (9 or 12))
            {
                return null;
            }

            int sectorSize = 1 << sectorShift;
            // Sector 0 begins right after the header, so the count excludes it. A 4,608-byte file
            // with 512-byte sectors holds 8 sectors. A file no larger than one sector has none and
            // does not parse.
            long sectorCount = stream.Length / sectorSize - 1;
            if (sectorCount <= 0)
            {
                return null;
            }

            var fat = ReadFat(stream, header, sectorSize, sectorCount);
            if (fat.Count == 0)
            {
                return null;
            }

            var names = new HashSet<string>(StringComparer.Ordinal);
            // The header's first directory sector starts the walk. If it is out of range, the loop
            // never runs and the end-of-chain check below rejects the file.
            uint directorySector = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(48));
            var sector = new byte[sectorSize];
            int entries = MaxEntries;
            // A well-formed chain visits each sector at most once, so it cannot take more steps
            // than there are sectors. This bound stops a cyclic chain from looping forever.
            long sectorSteps = sectorCount;

            while (directorySector < (long)sectorCount && entries > 0 && sectorSteps-- > 0)
            {
                if (!ReadSector(stream, directorySector, sectorSize, sector))
                {
                    return null;
                }

                for (int offset = 0; offset + DirectoryEntryLength <= sector.Length && entries > 0; offset += DirectoryEntryLength)
                {
                    // Slots that yield no name still count against the ceiling, so a directory
                    // full of empty slots stops at the same point.
                    entries--;
                    string name = Read(sector.AsSpan(offset, DirectoryEntryLength));
                    if (name != null)
                    {
                        names.Add(name);
                    }
                }

                uint? next = ReadNext(stream, fat, directorySector, sectorSize);
                if (next is null)
                {
                    return null;
                }

                directorySector = next.Value;
            }

            // The walk has to finish on a marker past the regular range, meaning the real end of
            // the chain. If it stopped on a bound or an out-of-range sector, the listing is
            // incomplete and is dropped.
            if (directorySector <= MaxRegularSector || names.Count == 0)
            {
                return null;
            }

            return names;
        }

        /// <summary>A directory entry is 128 bytes: a 64-byte UTF-16 name then its metadata.</summary>
        private const int DirectoryEntryLength = 128;

        private static string Read(ReadOnlySpan<byte> entry)
        {
            // A zero entry type marks an unused slot. Its name bytes are ignored.
            if (entry[66] == 0)
            {
                return null;
            }

            ushort nameLength = BinaryPrimitives.ReadUInt16LittleEndian(entry[64..]);
            // The length is in bytes and includes the two-byte NUL. 4 is the smallest length that
            // leaves at least one character, 64 fills the whole name field, and an odd count
            // cannot be UTF-16.
            if (nameLength is < 4 or > 64 || nameLength % 2 != 0)
            {
                return null;
            }

            // The length counts the terminating NUL, which is dropped here.
            return Encoding.Unicode.GetString(entry[..(nameLength - 2)]);
        }

        private static List<uint> ReadFat(Stream stream, byte[] header, int sectorSize, long sectorCount)
        {
            var fat = new List<uint>();

            // The header holds 109 DIFAT slots, and the first value that is not a regular sector
            // in range ends the list.
            for (int i = 0; i < 109; i++)
            {
                uint entry = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(76 + i * 4));
                if (entry >= sectorCount)
                {
                    break;
                }

                fat.Add(entry);
            }

            uint next = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(68));
            // The header's DIFAT-sector count is clamped by both the file's size and 16,384, so a
            // forged count cannot drive more reads than the file can hold.
            uint remaining = Math.Min(BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(72)), (uint)Math.Min(sectorCount, 16_384));
            int entriesPerSector = sectorSize / 4;
            var sector = new byte[sectorSize];

            while (next < sectorCount && remaining-- > 0 && fat.Count < MaxDirectorySectors)
            {
                if (!ReadSector(stream, next, sectorSize, sector))
                {
                    // If a DIFAT sector cannot be read, the FAT is kept as gathered so far.
                    // Sectors it cannot map later make ReadNext return null.
                    break;
                }

                // The last entry links to the next DIFAT sector.
                for (int i = 0; i < entriesPerSector - 1 && fat.Count < MaxDirectorySectors; i++)
                {
                    uint entry = BinaryPrimitives.ReadUInt32LittleEndian(sector.AsSpan(i * 4));
                    if (entry >= sectorCount)
                    {
                        break;
                    }

                    fat.Add(entry);
                }

                next = BinaryPrimitives.ReadUInt32LittleEndian(sector.AsSpan((entriesPerSector - 1) * 4));
            }

            return fat;
        }

        /// <summary>
        /// The next sector in <paramref name="sector"/>'s chain, or <c>null</c> when the sector
        /// has no FAT entry or the read fails.
        /// </summary>
        private static uint? ReadNext(Stream stream, List<uint> fat, uint sector, int sectorSize)
        {
            uint entriesPerSector = (uint)(sectorSize / 4);
            // Each FAT sector holds sectorSize/4 entries. With 512-byte sectors, sector 300 lives
            // in FAT sector index 2 at entry 44.
            int fatIndex = (int)(sector / entriesPerSector);
            if (fatIndex >= fat.Count)
            {
                return null;
            }

            // The remainder is multiplied in uint and widened only for the addition. With a
            // 4096-byte sector the largest in-sector offset is 4092, so it cannot overflow.
            long position = SectorOffset(fat[fatIndex], sectorSize) + sector % entriesPerSector * 4u;
            byte[] entry = new byte[4];
            stream.Position = position;
            return ReadExactly(stream, entry) ? BinaryPrimitives.ReadUInt32LittleEndian(entry) : null;
        }

        private static bool ReadSector(Stream stream, uint sector, int sectorSize, byte[] buffer)
        {
            // Sector numbers above the regular range are markers, not locations.
            if (sector > MaxRegularSector)
            {
                return false;
            }

            stream.Position = SectorOffset(sector, sectorSize);
            return ReadExactly(stream, buffer);
        }

        private static long SectorOffset(uint sector, int sectorSize)
        {
            // The +1 skips the header, which takes the place of one sector. With 512-byte sectors,
            // sector 0 starts at byte 512.
            return (sector + 1L) * sectorSize;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            // A short read at end of stream reports false instead of throwing, so a truncated file
            // just yields no names.
            return stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false) == buffer.Length;
        }
    }
}
