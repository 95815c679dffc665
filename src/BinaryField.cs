/*
 * Arithmetic on length-prefixed coefficient arrays. AddWords normalizes its result, while
 * MultiplyWords and SquareWords return fresh unreduced buffers that callers pass to Reduce, which
 * folds powers above x^(m-1) back in place. Inversion, square root, trace and half-trace are all
 * chains of squaring plus Reduce. The constructor scans single-bit elements for one of trace 1,
 * which HalfTrace needs. ToBigNumber and LoadWords convert through BaseDegree-bit digits, and
 * FillRandom derives elements from SampleCounter, which Clone copies along with private copies of
 * the tables.
 */
using System;

// GF((2^n)^m) = GF(2^n)[x] / (x^m + x^Step + 1). An element is a Words array:
// w[0] = L, the number of coefficients (0 for zero), w[1..L] the coefficients
// of x^0..x^(L-1) in the basis of FieldTables(n, Polynomial), with w[L] != 0.
internal class BinaryField : ICloneable
{
    public uint BaseDegree;
    public uint BaseSize;
    public uint ExtensionDegree;
    public uint TotalDegree;
    public uint SampleCounter;

    private uint step;
    private FieldTables tables;
    private uint[] traceOne;

    public BinaryField(ParameterSet p)
    {
        BaseDegree = p.FieldDegree;
        BaseSize = 1u << (int)p.FieldDegree;
        ExtensionDegree = p.Modulus;
        TotalDegree = p.FieldDegree * p.Modulus;
        step = p.Step;
        tables = new FieldTables(p.FieldDegree, p.Polynomial);

        // The all-zero start has trace 0, so the loop body runs at least once. Each pass sets only
        // bit bit%BaseDegree of coefficient bit/BaseDegree, and the loop stops at the first
        // element whose trace is 1.
        traceOne = new uint[386];
        for (uint bit = 0; TraceOf(traceOne) == 0; bit++)
        {
            traceOne = new uint[386];
            traceOne[0] = 1 + bit / BaseDegree;
            traceOne[1 + bit / BaseDegree] = 1u << (int)(bit % BaseDegree);
        }
    }

    protected BinaryField(BinaryField other)
    {
        BaseDegree = other.BaseDegree;
        BaseSize = other.BaseSize;
        ExtensionDegree = other.ExtensionDegree;
        TotalDegree = other.TotalDegree;
        SampleCounter = other.SampleCounter;
        step = other.step;
        tables = (FieldTables)other.tables.Clone();
        traceOne = (uint[])other.traceOne.Clone();
    }

    public static void CopyWords(uint[] src, uint[] dst)
    {
        Array.Copy(src, dst, src[0] + 1);
    }

    public static bool WordsEqual(uint[] a, uint[] b)
    {
        // Index 0 is compared first, so normalized elements of different lengths return false at
        // once.
        for (uint i = 0; i <= a[0]; i++)
        {
            if (a[i] != b[i])
                return false;
        }
        return true;
    }

    private static void Normalize(uint[] w)
    {
        while (w[0] != 0 && w[w[0]] == 0)
            w[0]--;
    }

    public uint[] AddWords(uint[] a, uint[] b)
    {
        uint[] sum = new uint[386];
        sum[0] = Math.Max(a[0], b[0]);
        for (uint i = 1; i <= sum[0]; i++)
        {
            sum[i] = (i <= a[0] ? a[i] : 0) ^ (i <= b[0] ? b[i] : 0);
        }
        Normalize(sum);
        return sum;
    }

    public uint[] MultiplyWords(uint[] a, uint[] b)
    {
        uint[] product = new uint[386];
        if (a[0] == 0 || b[0] == 0)
            return product;

        for (uint i = 1; i <= a[0]; i++)
        {
            if (a[i] == 0)
                continue;
            // Nonzero coefficients are multiplied by adding their logarithms modulo tables.Mask
            // and looking the sum up in ExpTable. Zero coefficients are skipped because they have
            // no logarithm.
            uint log = tables.LogTable[a[i]];
            for (uint j = 1; j <= b[0]; j++)
            {
                if (b[j] != 0)
                    product[i + j - 1] ^= tables.ExpTable[(log + tables.LogTable[b[j]]) % tables.Mask];
            }
        }
        // The top coefficient is the product of two nonzero leading coefficients, so no trimming
        // is needed. The product is left unreduced.
        product[0] = a[0] + b[0] - 1;
        return product;
    }

    public uint[] SquareWords(uint[] a)
    {
        uint[] square = new uint[386];
        if (a[0] == 0)
            return square;

        for (uint i = 1; i <= a[0]; i++)
        {
            if (a[i] != 0)
                square[2 * i - 1] = tables.ExpTable[2u * tables.LogTable[a[i]] % tables.Mask];
        }
        square[0] = 2 * a[0] - 1;
        return square;
    }

    // x^m = x^Step + 1, from the highest power down.
    public void Reduce(uint[] w)
    {
        // Index i holds x^(i-1). With m = 7 and Step = 1, index 9 (x^8) moves to indices 2 and 3
        // (x + x^2). Working downward refolds any terms that land above m.
        for (uint i = w[0]; i > ExtensionDegree; i--)
        {
            uint c = w[i];
            w[i] = 0;
            w[i - ExtensionDegree] ^= c;
            w[i - ExtensionDegree + step] ^= c;
        }
        w[0] = Math.Min(w[0], ExtensionDegree);
        Normalize(w);
    }

    // a^(2^N - 2) = a^2 * a^4 * ... * a^(2^(N-1)); zero for zero.
    public uint[] InvertWords(uint[] a)
    {
        uint[] power = a;
        uint[] result = new uint[386];
        result[0] = 1;
        result[1] = 1;
        // After i squarings, power is a^(2^i), so exactly the exponents 2 through 2^(N-1) are
        // multiplied in.
        for (uint i = 1; i < TotalDegree; i++)
        {
            power = SquareWords(power);
            Reduce(power);
            result = MultiplyWords(result, power);
            Reduce(result);
        }
        return result;
    }

    // sqrt(a) = a^(2^(N-1)).
    public void SquareRootWords(uint[] src, uint[] dst)
    {
        uint[] root = src;
        for (uint i = 1; i < TotalDegree; i++)
        {
            root = SquareWords(root);
            Reduce(root);
        }
        CopyWords(root, dst);
    }

    public uint TraceOf(uint[] c)
    {
        uint[] power = c;
        uint[] sum = c;
        // Sums the N conjugates of c. The sum lies in GF(2), so any nonzero result means trace 1.
        for (uint i = 1; i < TotalDegree; i++)
        {
            power = SquareWords(power);
            Reduce(power);
            sum = AddWords(sum, power);
        }
        return sum[0] == 0 ? 0u : 1u;
    }

    // z with z^2 + z = c when TraceOf(c) is 0, for an odd or even N:
    // z = sum over i < N-1 of c^(2^i) * (1 + tau + tau^2 + ... + tau^(2^i)), TraceOf(tau) = 1.
    public uint[] HalfTrace(uint[] c)
    {
        uint[] result = new uint[386];
        uint[] partial = new uint[386];
        partial[0] = 1;
        partial[1] = 1;
        uint[] tau = traceOne;
        uint[] power = c;
        for (uint i = 0; i + 1 < TotalDegree; i++)
        {
            // partial gains tau^(2^i) before tau is squared. The output solves z^2 + z = c only
            // when TraceOf(c) is 0.
            partial = AddWords(partial, tau);
            tau = SquareWords(tau);
            Reduce(tau);
            result = AddWords(result, MultiplyWords(power, partial));
            power = SquareWords(power);
            Reduce(power);
        }
        // Reduction is linear, so a single Reduce on the summed unreduced products is enough.
        Reduce(result);
        return result;
    }

    public BigNumber ToBigNumber(uint[] w)
    {
        BigNumber value = 0u;
        for (uint i = w[0]; i > 0; i--)
        {
            // w[1] is the lowest digit. With BaseDegree 9, [2, 5, 3] gives 3*512 + 5 = 1541, and
            // LoadWords turns 1541 back into [2, 5, 3].
            value = (value << (int)BaseDegree) + w[i];
        }
        return value;
    }

    public void LoadWords(BigNumber value, uint[] w)
    {
        w[0] = 0;
        for (; value != 0u; value >>= (int)BaseDegree)
        {
            w[0]++;
            w[w[0]] = (uint)(value & (BaseSize - 1u));
        }
    }

    // The same sequence for the same SampleCounter, which each call advances.
    public void FillRandom(uint[] w)
    {
        uint state = SampleCounter++;
        for (uint i = 1; i <= ExtensionDegree; i++)
        {
            // A linear congruential step. Bits 16 and up, masked to BaseDegree bits, give each
            // coefficient. Only m coefficients are drawn, so no reduction is needed.
            state = state * 214013 + 2531011;
            w[i] = (state >> 16) & (BaseSize - 1u);
        }
        w[0] = ExtensionDegree;
        Normalize(w);
    }

    public object Clone()
    {
        return new BinaryField(this);
    }
}
