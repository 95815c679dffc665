/*
 * Implements the point group of y² + xy = x³ + b over the extension field from BinaryField, with b
 * held in curveConstant. The constructor derives the group order from the base-field point count
 * and finds or restores a generator, and Add, Subtract and ScalarMultiply supply the arithmetic
 * behind ElementPair's operators. Points compress to a BigNumber as 2·x plus one bit choosing y
 * and decompress by solving a quadratic with trace and half-trace. The identity is the pair whose
 * coordinates both have Words[0] = 0.
 */
using System;

internal class LucasGroup : BinaryField, ICloneable
{
    public ElementPair Generator;
    public BigNumber Order;

    private RingElement curveConstant = new RingElement();

    protected LucasGroup(LucasGroup x)
        : base(x)
    {
        if (x.Generator != null)
        {
            Generator = (ElementPair)x.Generator.Clone();
        }
        Order = x.Order.Clone();
        curveConstant = (RingElement)x.curveConstant.Clone();
    }

    public LucasGroup(ExtendedParameterSet e)
        : base(e)
    {
        // b is a one-word element: Words[0] = 1 with Seed in Words[1], the layout LowBit reads.
        curveConstant.Ring = this;
        curveConstant.Words[0] = 1;
        curveConstant.Words[1] = e.Seed;

        uint root = 1u << (int)((e.FieldDegree + 1) / 2);

        uint lower = BaseSize - 2u * root;

        // Rebuilds the base-field point count stored as Index; FieldDegree 9 gives root 32, and
        // Index 48 then gives BaseSize − 64 + 96.
        uint count = lower + 2u * e.Index;

        BigNumber cofactor = count * e.Multiplier;

        Order = e.Order;

        if (Order == 0u)
        {
            BigNumber baseValue = BigNumber.PowerOfTwo(BaseDegree);

            // Order = 2^TotalDegree + 1 − V_ExtensionDegree(t), with t = 2^BaseDegree + 1 − count
            // the base trace, then divided by count·Multiplier to leave the large prime part.
            Order = BigNumber.PowerOfTwo(TotalDegree) + 1u - LucasSequence
                            (
                                baseValue - (count - 1u),
                                baseValue,
                                ExtensionDegree
                            );
            Order /= cofactor;

            e.Order = Order;
        }

        if (e.Generator == 0u)
        {
            SampleCounter = 0;

            // Multiplying a random point by the cofactor lands in the prime-order subgroup; the
            // loop retries when that gives the identity.
            do
            {
                Generator = cofactor * Sample();
            } while (Generator.X.Words[0] + Generator.Y.Words[0] == 0);

            e.Generator = ExtractValue(Generator);
        }
        else
        {
            Generator = FromValue(e.Generator);
        }
    }

    public ElementPair Sample()
    {
        ElementPair point = new ElementPair(this);

        do
        {
            FillRandom(point.X.Words);
        }
        while (Lift(point) == 0);

        return point;
    }

    /// <summary>
    /// Compression: 2·x plus the low bit of y/x; a point with x = 0 and nonzero y encodes as 1, the
    /// identity as 0. FromValue reverses each case.
    /// </summary>
    public static BigNumber ExtractValue(ElementPair d)
    {
        BigNumber value = 0u;

        if (d.X.Words[0] != 0)
        {
            value = ExtractX(d);

            value = value * 2u + LowBit(d.Y / d.X);
        }
        else if (d.Y.Words[0] != 0u)
        {
            value = 1u;
        }
        else
        {
            value = 0u;
        }

        return value;
    }

    public ElementPair FromValue(BigNumber u)
    {
        uint lowBit = (uint)(u & 1u);
        ElementPair res = new ElementPair(this);

        u >>= 1;
        LoadWords(u, res.X.Words);

        if (res.X.Words[0] != 0 || lowBit != 0)
        {
            this.Decompress(res, lowBit);
        }
        else
        {
            // Value 0 leaves both coordinates zero, giving the identity; res.Y now shares res.X's
            // object.
            res.Y = res.X;
        }

        return res;
    }

    public static BigNumber ExtractX(ElementPair a)
    {
        return a.Owner.ToBigNumber(a.X.Words);
    }

    /// <summary>
    /// Returns a or b itself when the other is the identity, so the result may share objects with
    /// an argument.
    /// </summary>
    public ElementPair Add(ElementPair a, ElementPair b)
    {
        ElementPair res = new ElementPair(a.Owner);

        if (a.X.Words[0] + a.Y.Words[0] == 0)
        {
            res = b;
        }
        else if (b.X.Words[0] + b.Y.Words[0] == 0)
        {
            res = a;
        }
        else
        {
            uint[] slope, second, third;

            uint[] first = AddWords(a.X.Words, b.X.Words);

            // Equal x: equal y means doubling, otherwise b is −a and the sum is the identity.
            if (first[0] == 0)
            {
                if (BinaryField.WordsEqual(a.Y.Words, b.Y.Words))
                {
                    // Doubling uses slope λ = x + y/x, x₃ = λ² + λ and y₃ = x² + λ·x₃ + x₃.
                    first = InvertWords(a.X.Words);

                    second = MultiplyWords(first, a.Y.Words);
                    Reduce(second);

                    slope = AddWords(second, a.X.Words);

                    first = SquareWords(slope);
                    Reduce(first);

                    res.X.Words = AddWords(first, slope);

                    first = SquareWords(a.X.Words);

                    second = MultiplyWords(slope, res.X.Words);
                    third = AddWords(first, second);
                    Reduce(third);

                    res.Y.Words = AddWords(third, res.X.Words);
                }
                else
                {
                    res.X.Words[0] = 0;
                    res.Y.Words[0] = 0;
                }
            }
            else
            {
                // General case: λ = (y₁ + y₂)/(x₁ + x₂), x₃ = λ² + λ + x₁ + x₂, y₃ = λ·(x₁ + x₃) +
                // x₃ + y₁.
                second = InvertWords(first);

                first = AddWords(a.Y.Words, b.Y.Words);
                slope = MultiplyWords(first, second);
                Reduce(slope);

                first = SquareWords(slope);
                Reduce(first);

                second = AddWords(first, slope);
                first = AddWords(second, a.X.Words);
                res.X.Words = AddWords(first, b.X.Words);

                first = AddWords(a.X.Words, res.X.Words);
                second = MultiplyWords(slope, first);
                Reduce(second);

                first = AddWords(second, res.X.Words);
                res.Y.Words = AddWords(first, a.Y.Words);
            }
        }

        return res;
    }

    /// <summary>
    /// Negation keeps x and replaces y by x + y.
    /// </summary>
    public ElementPair Subtract(ElementPair a, ElementPair b)
    {
        ElementPair res = new ElementPair(this);

        BinaryField.CopyWords(b.X.Words, res.X.Words);
        res.Y.Words = AddWords(b.X.Words, b.Y.Words);
        return this.Add(a, res);
    }

    /// <summary>
    /// Signed-digit multiplication: digit i is bit i of 3n minus bit i of n, and these digits times
    /// 2^(i−1) sum to n, while runner holds 2^(i−1)·point. For n = 7, 3n = 10101b and n = 111b give
    /// −1 at i = 1 and +1 at i = 4, so the result is 8P − P.
    /// </summary>
    public static ElementPair ScalarMultiply(ElementPair point, BigNumber n)
    {
        ElementPair res = new ElementPair(point.Owner);
        BigNumber t = n * 3u;

        res.X.Words[0] = 0;
        res.Y.Words[0] = 0;

        ElementPair runner = (ElementPair)point.Clone();

        uint last = t.BitLength() - 1;
        uint i = 1;
        while (true)
        {
            int j = t.GetBit(i);
            int p = n.GetBit(i);
            if (j == 1 && p == 0)
            {
                res += runner;
            }
            if (j == 0 && p == 1)
            {
                res -= runner;
            }

            if (i == last)
            {
                break;
            }
            i++;

            runner += runner;
        }
        return res;
    }

    private int Lift(ElementPair b)
    {
        return this.Decompress(b, 0u);
    }

    /// <summary>
    /// For x ≠ 0, y = x·z where z² + z = (x³ + b)/x²; a nonzero trace means no solution and returns
    /// 0. HalfTrace gives one root and XOR-ing 1 into the lowest word gives the other, z + 1,
    /// chosen so LowBit(z) matches lowBit, the bit ExtractValue stores as LowBit(y/x).
    /// </summary>
    private int Decompress(ElementPair b, uint lowBit)
    {
        if (b.X.Words[0] == 0)
        {
            // With x = 0 the equation becomes y² = b, so y is the square root of b.
            SquareRootWords(curveConstant.Words, b.Y.Words);
        }
        else
        {
            RingElement test = RingElement.Square(b.X) * b.X + curveConstant;
            b.Y.Words[0] = 0;
            if (test.Words[0] != 0)
            {
                RingElement y = new RingElement(this);
                RingElement quotient = test / RingElement.Square(b.X);
                if (TraceOf(quotient.Words) != 0)
                {
                    return 0;
                }
                y.Words = HalfTrace(quotient.Words);
                if (LowBit(y) != lowBit)
                {
                    y.Words[1] ^= 1;
                }

                b.Y = b.X * y;
            }
        }
        return 1;
    }

    /// <summary>
    /// Returns 0 when g^i ≡ 1 (mod p) for some i from 1 to n − 1, else 1.
    /// </summary>
    public static int CheckOrder(uint n, BigNumber g, BigNumber p)
    {
        BigNumber r = 1U;

        for (uint i = 1; i < n; i++)
        {
            r = r * g % p;
            if ((r == 1U))
                return 0;
        }

        return 1;
    }

    /// <summary>
    /// Runs V₀ = 2, V₁ = trace, V_k = trace·V_(k−1) − fieldSize·V_(k−2) and returns V_degree; trace
    /// 3, fieldSize 2, degree 2 gives 3·3 − 2·2 = 5.
    /// </summary>
    public static BigNumber LucasSequence(BigNumber trace, BigNumber fieldSize, uint degree)
    {
        BigNumber next, previous, current;

        previous = 2u;
        current = trace.Clone();

        for (; degree > 1; degree--)
        {
            next = trace * current - fieldSize * previous;
            previous = current;
            current = next;
        }
        return current;
    }

    /// <summary>
    /// The zero element has no data words, so its low bit counts as 0.
    /// </summary>
    private static uint LowBit(RingElement h)
    {
        if (h.Words[0] == 0)
        {
            return 0;
        }
        else
        {
            return h.Words[1] & 1;
        }
    }

    public new object Clone()
    {
        return new LucasGroup(this);
    }
}
