/// <summary>
/// Treats an int as a set of flag bits. BitOperations adds, removes and tests a mask. Bits maps an
/// index from 0 to 31 to its single-bit mask, and stores or reads an 8-bit value at a chosen byte
/// position.
/// </summary>
public static class BitOperations
{
    public static int Add(this int memory, int index)
    {
        return memory |= index;
    }

    public static int Remove(int memory, int index)
    {
        if (Contains(memory, index))
        {
            // XOR clears the bits here only because Contains has just shown that all of them are
            // set.
            return memory ^= index;
        }

        return memory;
    }

    public static bool Contains(this int memory, int index)
    {
        // True only when every bit of index is set in memory, so an index of 0 is always
        // contained.
        return (memory & index) == index;
    }
}

public static class Bits
{
    /// <summary>
    /// Entry i equals 1 &lt;&lt; i; the last entry is the sign bit, so GetBit(31) is negative and
    /// indexes outside 0..31 throw.
    /// </summary>
    private static int[] bits = {
        1, 2, 4, 8, 16, 32, 64, 128, 256, 512, 1024, 2048,
        4096, 8192, 16384, 32768, 65536, 131072, 262144, 524288, 1048576, 2097152, 4194304, 8388608,
        16777216, 33554432, 67108864, 134217728, 268435456, 536870912, 1073741824, -2147483648,
    };

    private static int[] masks = {255, 65280, 16711680, -16777216};

    public static int GetBit(this int index)
    {
        return bits[index];
    }

    public static int Set8bitState(int state, int order)
    {
        return state <<= (order*8);
    }

    public static int Add8bitState(int state, int order)
    {
        // Moves state into byte order and fills every other byte with ones, e.g. state 5, order 1
        // gives 0x0500 with bytes 0, 2 and 3 set to 0xFF.
        state <<= (order * 8);
        for (int i = 0; i < 4; i++)
        {
            if (i != order)
            {
                state |= masks[i];
            }
        }

        return state;
    }

    public static int Get8BitState(int memory, int order)
    {
        return (memory &= masks[order]) >> (order*8);
    }
}
