/*
 * Builds exponent and logarithm tables for the field of 2^n elements defined by polynomial g, then
 * uses them to count, for every constant b, the points of y² + xy = x³ + b over that field.
 * ExpTable runs through every nonzero element only when g is primitive, which IrreducibleSearch
 * supplies.
 */
using System;

class FieldTables : ICloneable
{
    public ushort[] ExpTable;
    public ushort[] LogTable;

    public uint Degree, Size, Mask;

    public FieldTables(uint n, uint g)
    {
        Degree = n;
        Size = 1U << (int)n;
        Mask = (1U << (int)n) - 1U;
        LogTable = new ushort[1 << (int)n];
        ExpTable = new ushort[1 << (int)n];

        // g holds only the terms below x^n; OR-ing in Size adds the leading term, so the XOR
        // during reduction clears bit n.
        g |= Size;

        uint x = 1;
        for (uint y = 0; y < Mask; y++)
        {
            LogTable[x] = (ushort)y;
            ExpTable[y] = (ushort)x;
            x *= 2;
            if ((x & Size) != 0)
                x ^= g;
        }
        // The logarithm of zero has no value, so it gets Mask as a marker; Mask is also one past
        // the last exponent filled in ExpTable.
        LogTable[0] = (ushort)Mask;

    }

    protected FieldTables(FieldTables other)
    {
        ExpTable = (ushort[])other.ExpTable.Clone();
        LogTable = (ushort[])other.LogTable.Clone();
        Degree = other.Degree;
        Size = other.Size;
        Mask = other.Mask;
    }

    /// <summary>
    /// Entry b ends as the point count: 2 for the point at infinity and (0, √b), 2 more at b = x³
    /// for the roots y = 0 and y = x that the logarithm loops must skip, and 1 for each other y,
    /// whose y(x + y) + x³ gives b.
    /// </summary>
    public uint[] CountPoints()
    {
        uint[] table = new uint[Size];

        uint k = 1;
        for (; k < Size; k++)
            table[k] = 2;

        for (uint y = 1; y < Size; y++)
        {
            uint p, z;
            uint x = LogTable[y];
            uint w = ExpTable[(3 * x) % Mask];

            table[w] += 2;
            p = 1;
            for (; p < y; p++)
            {
                // Adds logarithms to multiply p by y + p, wrapping at Mask because nonzero
                // elements have order dividing 2^n − 1.
                z = (uint)LogTable[p] + (uint)LogTable[y ^ p];
                if (z >= Mask)
                    z -= Mask;
                k = w ^ ExpTable[z];
                table[k] += 1;
            }
            p = 1 + y;
            for (; p < Size; p++)
            {
                z = (uint)LogTable[p] + (uint)LogTable[y ^ p];
                if (z >= Mask)
                    z -= Mask;
                k = w ^ ExpTable[z];
                table[k] += 1;
            }
        }

        return table;
    }

    public object Clone()
    {
        return new FieldTables(this);
    }
}
