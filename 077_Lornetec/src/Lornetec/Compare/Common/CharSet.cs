/*
 * Stores a set of UTF-16 chars as a bitmap split into 256 lazily allocated 32-byte blocks, one
 * block per 256-char range, and keeps a running count of the bits that are set. Add, Remove and
 * the bulk union, intersect and except methods change the bits and adjust the count by the number
 * of bits they flip, so Count never needs a rescan. ToArray and the struct Enumerator walk the
 * blocks in order, so chars come out ascending. Prune and CTZ are the bit helpers shared by both
 * paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Lornetec.Compare.Common
{
    /// <summary>
    /// Fast charset based on two-level 65536/8 bit table.
    /// </summary>
    public sealed class CharSet : IReadOnlyCharSet
    {
        /// <summary>
        /// Indexed by the char's high byte; each non-null entry holds 256 bits, one per low byte. A
        /// block may stay allocated with every bit clear after removals.
        /// </summary>
        private readonly byte[][] bits;
        /// <summary>
        /// Must always equal the number of set bits across all blocks; every mutator keeps this by
        /// adding or subtracting exactly the bits it flips.
        /// </summary>
        private int count;

        public CharSet()
        {
            bits = new byte[256][];
        }

        public CharSet(IEnumerable<char> source) : this()
        {
            UnionWith(source); // Will detect argument type
        }
        public CharSet(CharSet source) : this()
        {
            UnionWith(source);
        }

        public static CharSet From(params IEnumerable<char>[] sources)
        {
            var set = new CharSet();
            foreach (var src in sources)
            {
                set.UnionWith(src);
            }
            return set;
        }

        public static CharSet From(params CharSet[] sources)
        {
            var set = new CharSet();
            foreach (var src in sources)
            {
                set.UnionWith(src);
            }
            return set;
        }

        private static readonly IReadOnlyCharSet sEmpty = new CharSet();
        public static IReadOnlyCharSet Empty => sEmpty;

        public int Count => count;
        public bool IsEmpty => count == 0;

        /// <summary>
        /// For 'A' (65): block 0, byte 65 &gt;&gt; 3 = 8, bit 1 &lt;&lt; (65 &amp; 7) = 2.
        /// Allocates the block on first use and returns false without touching count when the bit
        /// is already set.
        /// </summary>
        public bool Add(char c)
        {
            int blockI = c >> 8;
            var block = bits[blockI] ?? (bits[blockI] = new byte[256 / 8]);
            int i = c & 0xff;
            int ii = i >> 3;
            var bit = unchecked((byte)(1 << (i & 7)));
            bool isAlreadySet = (block[ii] & bit) != 0;
            if (isAlreadySet) return false;
            count++;
            block[ii] |= bit;
            return true;
        }

        /// <summary>
        /// A missing block means no char in that 256-char range is present, so it needs no
        /// allocation.
        /// </summary>
        public bool Contains(char c)
        {
            var block = bits[c >> 8];
            if (block == null) return false;
            int i = c & 0xff;
            var bit = unchecked((byte)(1 << (i & 7)));
            return (block[i >> 3] & bit) != 0;
        }

        /// <summary>
        /// Clears the bit but keeps the block even when it becomes all zero; SetEquals and the
        /// enumerators cope with such blocks.
        /// </summary>
        public bool Remove(char c)
        {
            var block = bits[c >> 8];
            if (block == null) return false;
            int i = c & 0xff;
            var bit = unchecked((byte)(1 << (i & 7)));
            bool isSet = (block[i >> 3] & bit) != 0;
            if (!isSet) return false;
            block[i >> 3] = unchecked((byte)(block[i >> 3] & ~bit));
            count--;
            return true;
        }

        /// <summary>
        /// Works block by block: p ^ q holds exactly the bits cleared, so their popcount is
        /// subtracted from count. Blocks missing on either side are skipped because nothing can be
        /// removed there.
        /// </summary>
        public void ExceptWith(CharSet other)
        {
            for (int i = 0; i < 256; i++)
            {
                var them = other.bits[i];
                if (them == null) continue;
                var us = bits[i];
                if (us == null) continue;
                int rm = 0;
                for (int j = 0; j < 32; j++)
                {
                    byte p = us[j];
                    var q = unchecked((byte)(p & ~them[j]));
                    rm += Prune(unchecked((byte)(p ^ q)));
                    us[j] = q;
                }
                count -= rm;
            }
        }

        /// <summary>
        /// A CharSet argument takes the block-wise path; any other sequence removes one char at a
        /// time, and duplicates are harmless because Remove returns false for absent chars.
        /// </summary>
        public void ExceptWith(IEnumerable<char> other)
        {
            if (other is CharSet cs) 
            {
                ExceptWith(cs);
            }
            else 
            {
                foreach (var q in other) Remove(q);
            }
        }

        /// <summary>
        /// Unlike ExceptWith, a block that the other set lacks is dropped entirely after
        /// subtracting its popcount.
        /// </summary>
        public void IntersectWith(CharSet other)
        {
            for (int i = 0; i < 256; i++)
            {
                var us = bits[i];
                if (us == null) continue;
                int rm = 0;
                var them = other.bits[i];
                if (them == null)
                {
                    for (int j = 0; j < 32; j++) rm += Prune(us[j]);
                    bits[i] = null;
                    count -= rm;
                    continue;
                }
                for (int j = 0; j < 32; j++)
                {
                    var p = us[j];
                    var q = unchecked((byte)(p & them[j]));
                    rm += Prune(unchecked((byte)(p ^ q)));
                    us[j] = q;
                }
                count -= rm;
            }
        }

        /// <summary>
        /// The array is sized from count, so the bit walk must find exactly count set bits.
        /// Example: block 0, byte 8 gives baseC 64, and the bit 2 adds CTZ(2) = 1, yielding 'A'.
        /// </summary>
        public char[] ToArray()
        {
            var outputArray = new char[count];
            int outputIndex = 0;
            for (int i = 0; i < 256; i++)
            {
                var block = bits[i]; // Block here = range of 2^8
                if (block == null) continue;
                for (int j = 0; j < 32; j++)
                {
                    int bits = block[j];
                    if (bits == 0) continue;
                    int baseC = (i << 8) + (j << 3);

                    while (bits != 0)
                    {
                        // Two's complement trick: for 0b1010 this yields 0b0010.
                        int low = bits & -bits; // lowest 1
                        outputArray[outputIndex++] = unchecked((char)(baseC + CTZ(low)));
                        bits ^= low; // remove the lowest 1
                    }
                }
            }
            return outputArray;
        }

        /// <summary>
        /// Chooses the fastest route by runtime type, so the constructor taking
        /// IEnumerable&lt;char&gt; also gets the block-wise union when passed a CharSet.
        /// </summary>
        public void UnionWith(IEnumerable<char> source)
        {
            switch (source)
            {
                case CharSet cs : UnionWith(cs); break;
                case string s   : UnionWith(s); break;
                case char[] arr : foreach (var ch in arr) Add(ch); break;
                default         : foreach (var ch in source) Add(ch); break;
            }
        }
        public void UnionWith(string source)
        {
            var source2 = source;
            foreach (var ch in source2)
                 Add(ch);
        }
        /// <summary>
        /// Adds only q ^ p, the bits newly set, to count, so chars already present are not counted
        /// twice.
        /// </summary>
        public void UnionWith(CharSet other)
        {
            for (int i = 0; i < 256; i++)
            {
                var them = other.bits[i];
                if (them == null) continue;
                var us = bits[i];
                if (us == null)
                {
                    // Copies the other set's block instead of storing its reference, so later
                    // changes to either set do not affect the other.
                    var blk = new byte[256 / 8];
                    int ad = 0;
                    for (int j = 0; j < 32; j++) 
                    {
                        blk[j] = them[j];
                        ad += Prune(them[j]);
                    }
                    bits[i] = blk;
                    count += ad;
                    continue;
                }
                int add = 0;
                for (int j = 0; j < 32; j++)
                {
                    byte p = us[j];
                    var q = unchecked((byte)(p | them[j]));
                    add += Prune(unchecked((byte)(q ^ p)));
                    us[j] = q;
                }
                count += add;
            }
        }

        /// <summary>
        /// Non-CharSet input is first turned into a CharSet, which removes duplicates; differing
        /// counts then fail fast.
        /// </summary>
        public bool SetEquals(IEnumerable<char> other)
        {
            var cset = other as CharSet ?? new CharSet(other);
            if (cset.count != count) return false;
            for (int i = 0; i < 256; i++)
            {
                var us = bits[i]; 
                var them = cset.bits[i];
                if (us == null && them == null) continue; // Skip block
                if (us == null || them == null)
                {
                    // Here exactly one block is null; the other one (despite the variable name)
                    // equals "nothing present" only if all its bytes are zero.
                    var emptyBlock = us ?? them;
                    for (int j = 0; j < 32; j++)
                    {
                        if (emptyBlock[j] != 0) return false;
                    }
                    continue;
                }
                for (int j = 0; j < 32; j++)
                {
                    if (us[j] != them[j]) return false;
                }
            }
            return true;
        }

        public Enumerator GetEnumerator() => new Enumerator(this);
        IEnumerator<char> IEnumerable<char>.GetEnumerator() => GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Returns the number of set bits in the byte using the parallel bit-count steps; for
        /// 0b1011 it returns 3.
        /// </summary>
        private static int Prune(byte c)
        {
            uint value = c;
            value -= (value >> 1) & 0x55555555;
            value = (value & 0x33333333) + ((value >> 2) & 0x33333333);
            return (int)unchecked((value + (value >> 4)) & 0x0F0F0F0F);
        }
        /// <summary>
        /// Expects a single set bit within the low 8 bits and returns its position; for 128 the
        /// steps add 4, 2 and 1, giving 7.
        /// </summary>
        private static int CTZ(int c)
        {
            int r = 0;
            if ((c & 0xF) == 0) { r += 4; c >>= 4; }
            if ((c & 0x3) == 0) { r += 2; c >>= 2; }
            if ((c & 0x1) == 0) { r += 1; }
            return r;
        }

        /// <summary>
        /// The enumerator returned from the <see cref="GetEnumerator"/> method.
        /// </summary>
        public struct Enumerator : IEnumerator<char>
        {
            /// <summary>
            /// Same array object as the set's own table, so the walk reads the set's current
            /// blocks.
            /// </summary>
            private readonly byte[][] bits;
            private int i, j, rest;
            private char current;

            internal Enumerator(CharSet set)
            {
                this.bits = set.bits;
                // i = -1 and j = 32 make the first MoveNext run the block-advance branch and land
                // on the first allocated block.
                i = -1; j = 32; rest = 0; current = '\0';
            }
            public char Current => current;
            object IEnumerator.Current => current;

            /// <summary>
            /// Emits the lowest pending bit of the current byte, otherwise loads the next byte,
            /// moving on to the next non-null block once all 32 bytes are used.
            /// </summary>
            public bool MoveNext()
            {
                while (true)
                {
                    if (rest != 0)
                    {
                        int low = rest & -rest;
                        current = unchecked((char)((i << 8) + (j << 3) + CTZ(low)));
                        rest ^= low; // remove the lowest 1
                        return true;
                    }
                    j++;
                    if (j >= 32)
                    {
                        do { i++; } while (i < 256 && bits[i] == null);
                        if (i >= 256) return false; // Done
                        j = 0;
                    }
                    rest = bits[i][j]; // Set new rest
                }
            }
            /// <summary>
            /// Restarting requires a fresh enumerator from GetEnumerator.
            /// </summary>
            public void Reset() => throw new NotSupportedException();
            public void Dispose() { }
        }
    }


    public static class CharSetExtensions
    {
        /// <summary>
        /// Reads as a membership test from the char's side; it simply forwards to Contains.
        /// </summary>
        public static bool IsAnyOf(this char c, IReadOnlyCharSet set) => set.Contains(c);
    }
}
