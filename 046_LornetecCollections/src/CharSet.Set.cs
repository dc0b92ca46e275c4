/*
 * Bulk set operations for CharSet. Union picks a path by source type: another CharSet is merged
 * slot by slot, strings and char arrays are indexed directly, and anything else is enumerated.
 * Each per-char path goes through Add so the count stays right. SetEquals turns a non-CharSet
 * argument into a temporary CharSet, then compares counts and bitmaps.
 */
namespace Lornetec.Collections;


partial class CharSet
{
    public void UnionWith(IEnumerable<char> source)
    {
        if (source is CharSet set)
        {
            UnionWith(set);
            return;
        }

        if (source is string s)
        {
            UnionWith(s);
            return;
        }

        if (source is char[] cs)
        {
            foreach (var c in cs)
                Add(c);
            
            return;
        }
        
        foreach (var c in source)
            Add(c);
    }


    public void UnionWith(string source)
    {
        for (var i = 0; i < source.Length; ++i)
        {
            var c = source[i];
            Add(c);
        }
    }


    public void UnionWith(CharSet other)
    {
        for (var sei = 0; sei < 256; ++sei)
        {
            var oslot = other.slots[sei];
            if (oslot == null) continue;

            var slot = slots[sei];

            if (slot == null)
            {
                // Copies the other slot instead of sharing it, so later edits to either set stay
                // separate.
                var copied = new byte[32];
                var newBits = 0;
                
                for (var byi = 0; byi < 32; ++byi)
                {
                    copied[byi] = oslot[byi];
                    newBits += Popcount(oslot[byi]);
                }
                
                slots[sei] = copied;
                count += newBits;
            }
            else
            {
                var added = 0;
                
                for (var byi = 0; byi < 32; ++byi)
                {
                    var cur = slot[byi];
                    var next = (byte)(cur | oslot[byi]);
                    // Counts only newly set bits: cur 0b0101 and other 0b0011 give next 0b0111 and
                    // next^cur 0b0010, so one is added.
                    added += Popcount((byte)(next ^ cur));
                    slot[byi] = next;
                }
                
                count += added;
            }
        }
    }


    public bool SetEquals(IEnumerable<char> other)
    {
        // Duplicates in a plain sequence collapse here, so "aab" equals a set holding 'a' and 'b'.
        var oset = other as CharSet ?? new CharSet(other);

        // Equal members imply equal counts, so a mismatch ends the check early.
        if (oset.count != count)
            return false;
        
        for (var sei = 0; sei < 256; ++sei)
        {
            var aslot = slots[sei];
            var bslot = oset.slots[sei];
            
            if (aslot == null && bslot == null) continue;

            // A slot can stay allocated but all zero after removals, so it must still match a
            // missing slot.
            if (aslot == null || bslot == null)
            {
                var livesPopulated = aslot ?? bslot;
                
                for (var byi = 0; byi < 32; byi++)
                    if (livesPopulated[byi] != 0)
                        return false;
                
                continue;
            }
            
            for (var byi = 0; byi < 32; byi++)
                if (aslot[byi] != bslot[byi])
                    return false;
        }
        
        return true;
    }
}
