/*
 * Stores a set of chars as a two-level bitmap: the high byte of a char picks one of 256 slots, and
 * the low byte picks a bit in that slot's 32-byte array. Slots are allocated on the first Add and
 * are kept even when emptied, except in IntersectWith. Every mutating method changes count by the
 * number of bits it actually flipped, so Count needs no scan. Popcount and TrailingZeros serve the
 * bitwise loops.
 */
using System.Collections;


namespace Lornetec.Collections;


public sealed partial class CharSet
    : IReadOnlyCharSet
{
    /// <summary>
    /// Indexed by c&gt;&gt;8; a null entry means there is no member in that block of 256 chars.
    /// </summary>
    readonly byte[][] slots;
    int count;

    /// <summary>
    /// One shared empty instance, exposed only through the read-only interface.
    /// </summary>
    static readonly IReadOnlyCharSet empty = new CharSet();


    public CharSet()
    {
        slots = new byte[256][];
    }

    public CharSet(IEnumerable<char> source)
    {
        slots = new byte[256][];
        UnionWith(source);
    }

    public CharSet(CharSet source)
        : this()
    {
        UnionWith(source);
    }

    public static CharSet From(params IEnumerable<char>[] sources)
    {
        var result = new CharSet();

        foreach(var source in sources)
            result.UnionWith(source);
        
        return result;
    }

    public static CharSet From(params CharSet[] sources)
    {
        var result = new CharSet();

        foreach(var source in sources)
            result.UnionWith(source);
        
        return result;
    }

    public static IReadOnlyCharSet Empty => empty; 

    public int Count => count;

    public bool IsEmpty => count == 0;

    public bool Add(char c)
    {
        // For 'A' (65) this gives slot 0, bit index 65, byte 8 and mask 1<<1 = 0x02.
        var slot = slots[c>>8] ?? (slots[c>>8] = new byte[32]);
        var rostIdx = c & 255;
        var byteIdx = rostIdx >> 3;
        var bitVal = (byte)(1 << (rostIdx & 7));

        // If the char is already present, count stays unchanged and false is returned.
        if ((slot[byteIdx] & bitVal) != 0)
            return false;

        slot[byteIdx] |= bitVal;
        ++count;
        
        return true;
    }
    
    
    public bool Contains(char c)
    {
        var slot = slots[c>>8];

        if (slot == null) return false;
        
        var rostIdx = c & 255;

        return (slot[rostIdx >> 3] & (1 << (rostIdx&7))) != 0;
    }


    public bool Remove(char c)
    {
        var slot = slots[c >> 8];

        if (slot == null) return false;

        var rostIdx = c & 255;
        var byteIdx = rostIdx >> 3;
        var bitVal = (byte)(1 << (rostIdx & 7));

        if ((slot[byteIdx] & bitVal) == 0)
            return false;

        // The slot stays allocated even if this clears its last bit.
        slot[byteIdx] = (byte)(slot[byteIdx] & ~bitVal);
        count--;
        
        return true;
    }


    public void ExceptWith(CharSet other)
    {
        for (var sei = 0; sei < 256; ++sei)
        {
            var oslot = other.slots[sei];
            if (oslot==null) continue;
            
            var slot = slots[sei];
            if (slot == null) continue;
            
            var removed = 0;
            
            for (var byi = 0; byi < 32; ++byi)
            {
                var cur = slot[byi];
                var next = (byte)(cur & ~oslot[byi]);
                removed += Popcount((byte)(cur ^ next));
                slot[byi] = next;
            }
            
            count -= removed;
        }
    }

    
    public void ExceptWith(IEnumerable<char> other)
    {
        if (other is CharSet sibling)
        {
            ExceptWith(sibling);
            return;
        }

        foreach (var c in other)
            Remove(c);
    }
    
    
    public void IntersectWith(CharSet other)
    {
        for (var sei = 0; sei < 256; ++sei)
        {
            var slot = slots[sei];
            if (slot == null) continue;

            var oslot = other.slots[sei];

            // With no matching slot on the other side, every bit here goes, so the slot's bits are
            // counted and the slot is dropped.
            if (oslot == null)
            {
                var oldCount = 0;
                
                for (var byi = 0; byi < 32; ++byi)
                    oldCount += Popcount(slot[byi]);

                slots[sei] = null;
                count -= oldCount;
            }
            else
            {
                var removed = 0;
                
                for (var byi = 0; byi < 32; ++byi)
                {
                    var cur = slot[byi];
                    var next = (byte)(cur & oslot[byi]);
                    removed += Popcount((byte)(cur ^ next));
                    slot[byi] = next;
                }
                
                count -= removed;
            }
        }
    }


    public char[] ToArray()
    {
        // Sized from count, so it relies on count matching the set bits; members come out in
        // ascending order.
        var result = new char[count];
        var ri = 0;

        for (var sei = 0; sei < 256; ++sei)
        {
            var slot = slots[sei];
            if (slot == null) continue;

            for (var byi = 0; byi < 32; ++byi)
            {
                int bits = slot[byi];
                if (bits == 0) continue;

                var baseChar = (sei<<8) | (byi<<3);

                while (bits != 0)
                {
                    var low = bits & -bits;
                    result[ri++] = (char)(baseChar | TrailingZeros(low));
                    bits ^= low;
                }
            }
        }

        return result;
    }

    
    static int Popcount(byte c)
    {
        var x = (uint)c;

        // Sums bits in pairs, then in nibbles, then adds the two nibbles; for 0xFF the steps give
        // 0xAA, then 0x44, then 8.
        x = x - ((x>>1) & 0x55u);
        x = (x & 0x33u) + ((x>>2) & 0x33u);
        
        return (int)((x + (x>>4)) & 0xFu);
    }
    
    
    /// <summary>
    /// Expects a single bit of a byte: 0x20 gets 4 from the nibble test, then 1 more, giving 5. A
    /// zero input gives 7.
    /// </summary>
    static int TrailingZeros(int c)
    {
        var n = 0;

        if ((c & 0xF) == 0) { n += 4; c >>= 4; }
        if ((c & 0x3) == 0) { n += 2; c >>= 2; }
        if ((c & 0x1) == 0) n++;

        return n;
    }
}
