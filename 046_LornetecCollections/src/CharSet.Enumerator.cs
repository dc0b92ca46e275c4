/*
 * Yields the set's members in ascending code order. It scans the 256 slots of 32 bitmap bytes and,
 * for each nonzero byte, removes the lowest set bit one at a time. It reads the set's own slot
 * array, not a copy.
 */
using System.Collections;


namespace Lornetec.Collections;


public sealed partial class CharSet
{
    public struct Enumerator
        : IEnumerator<char>
    {
        readonly byte[][] slots;
        int sei;
        int byi;
        int bits;
        char current;

        internal Enumerator(CharSet set)
        {
            slots = set.slots;
            sei = -1;
            // Starting at 32 makes the first MoveNext go straight to the first allocated slot.
            byi = 32;
            bits = 0;
            current = '\0';
        }

        public char Current => current;

        object IEnumerator.Current => current;

        public bool MoveNext()
        {
            while (true)
            {
                if (bits != 0)
                {
                    // Isolates the lowest set bit: with sei 0, byi 8 and bits 0b110, low is 0b10
                    // and current becomes 'A' (65).
                    var low = bits & -bits;
                    current = (char)((sei<<8) | (byi<<3) | TrailingZeros(low));
                    bits ^= low;
                    return true;
                }

                ++byi;

                if (byi >= 32)
                {
                    // Unallocated slots are skipped whole.
                    do ++sei;
                    while (sei < 256 && slots[sei] == null);

                    if (sei >= 256)
                        return false;

                    byi = 0;
                }

                bits = slots[sei][byi];
            }
        }

        public void Reset() => throw new NotSupportedException();

        public void Dispose() { }
    }
    
    
    public Enumerator GetEnumerator() => new(this);
    
    IEnumerator<char> IEnumerable<char>.GetEnumerator() => GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
