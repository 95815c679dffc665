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
        Order = (BigNumber)x.Order.Clone();
        curveConstant = (RingElement)x.curveConstant.Clone();
    }

    public LucasGroup(ExtendedParameterSet e)
        : base(e)
    {
        curveConstant.Ring = this;
        curveConstant.Words[0] = 1;
        curveConstant.Words[1] = e.Seed;

        uint root = 1u << (int)((e.FieldDegree + 1) / 2);

        uint lower = BaseSize - 2u * root;

        uint count = lower + 2u * e.Index;

        BigNumber cofactor = (BigNumber)(count * e.Multiplier);

        Order = e.Tau;

        if (Order == (BigNumber)0u)
        {
            BigNumber baseValue = BigNumber.PowerOfTwo(BaseDegree);

            Order = BigNumber.PowerOfTwo(TotalDegree) + (BigNumber)1u - LucasSequence
                            (
                                baseValue - (BigNumber)(count - 1u),
                                baseValue,
                                ExtensionDegree
                            );
            Order /= cofactor;

            e.Tau = Order;
        }

        if (e.Rho == (BigNumber)0u)
        {
            SampleCounter = 0;

            do
            {
                Generator = cofactor * Sample();
            } while (Generator.Numerator.Words[0] + Generator.Denominator.Words[0] == 0);

            e.Rho = ExtractValue(Generator);
        }
        else
        {
            Generator = FromValue(e.Rho);
        }
    }

    public ElementPair Sample()
    {
        ElementPair point = new ElementPair(this);

        do
        {
            FillRandom(point.Numerator.Words);
        }
        while (Lift(point) == 0);

        return point;
    }

    public static BigNumber ExtractValue(ElementPair d)
    {
        BigNumber value = (BigNumber)0u;

        if (d.Numerator.Words[0] != 0)
        {
            value = ComputeTrace(d);

            value = value * (BigNumber)2u + (BigNumber)LowBit(d.Denominator / d.Numerator);
        }
        else if (d.Denominator.Words[0] != 0u)
        {
            value = (BigNumber)1u;
        }
        else
        {
            value = (BigNumber)0u;
        }

        return value;
    }

    public ElementPair FromValue(BigNumber u)
    {
        uint lowBit = (uint)(u & (BigNumber)1u);
        ElementPair res = new ElementPair(this);

        u >>= 1;
        LoadWords(u, res.Numerator.Words);

        if (res.Numerator.Words[0] != 0 || lowBit != 0)
        {
            this.Decompress(res, lowBit);
        }
        else
        {
            res.Denominator = res.Numerator;
        }

        return res;
    }

    public static BigNumber ComputeTrace(ElementPair a)
    {
        return a.Owner.ToBigNumber(a.Numerator.Words);
    }

    public ElementPair Add(ElementPair k, ElementPair i)
    {
        ElementPair res = new ElementPair(k.Owner);

        if (k.Numerator.Words[0] + k.Denominator.Words[0] == 0)
        {
            res = i;
        }
        else if (i.Numerator.Words[0] + i.Denominator.Words[0] == 0)
        {
            res = k;
        }
        else
        {
            uint[] slope, second, third;

            uint[] first = AddWords(k.Numerator.Words, i.Numerator.Words);

            if (first[0] == 0)
            {
                if (BinaryField.WordsEqual(k.Denominator.Words, i.Denominator.Words))
                {
                    first = InvertWords(k.Numerator.Words);

                    second = MultiplyWords(first, k.Denominator.Words);
                    Reduce(second);

                    slope = AddWords(second, k.Numerator.Words);

                    first = SquareWords(slope);
                    Reduce(first);

                    res.Numerator.Words = AddWords(first, slope);

                    first = SquareWords(k.Numerator.Words);

                    second = MultiplyWords(slope, res.Numerator.Words);
                    third = AddWords(first, second);
                    Reduce(third);

                    res.Denominator.Words = AddWords(third, res.Numerator.Words);
                }
                else
                {
                    res.Numerator.Words[0] = 0;
                    res.Denominator.Words[0] = 0;
                }
            }
            else
            {
                second = InvertWords(first);

                first = AddWords(k.Denominator.Words, i.Denominator.Words);
                slope = MultiplyWords(first, second);
                Reduce(slope);

                first = SquareWords(slope);
                Reduce(first);

                second = AddWords(first, slope);
                first = AddWords(second, k.Numerator.Words);
                res.Numerator.Words = AddWords(first, i.Numerator.Words);

                first = AddWords(k.Numerator.Words, res.Numerator.Words);
                second = MultiplyWords(slope, first);
                Reduce(second);

                first = AddWords(second, res.Numerator.Words);
                res.Denominator.Words = AddWords(first, k.Denominator.Words);
            }
        }

        return res;
    }

    public ElementPair Subtract(ElementPair k, ElementPair i)
    {
        ElementPair res = new ElementPair(this);

        BinaryField.CopyWords(i.Numerator.Words, res.Numerator.Words);
        res.Denominator.Words = AddWords(i.Numerator.Words, i.Denominator.Words);
        return this.Add(k, res);
    }

    public static ElementPair ScalarMultiply(ElementPair k, BigNumber n)
    {
        ElementPair res = new ElementPair(k.Owner);
        BigNumber t = n * (BigNumber)3u;

        res.Numerator.Words[0] = 0;
        res.Denominator.Words[0] = 0;

        ElementPair runner = (ElementPair)k.Clone();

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

    private int Decompress(ElementPair b, uint h)
    {
        if (b.Numerator.Words[0] == 0)
        {
            SquareRootWords(curveConstant.Words, b.Denominator.Words);
        }
        else
        {
            RingElement test = SquareOf(b.Numerator) * b.Numerator + curveConstant;
            b.Denominator.Words[0] = 0;
            if (test.Words[0] != 0)
            {
                RingElement y = new RingElement(this);
                RingElement quotient = test / SquareOf(b.Numerator);
                if (TraceOf(quotient.Words) != 0)
                {
                    return 0;
                }
                y.Words = HalfTrace(quotient.Words);
                if (LowBit(y) != h)
                {
                    y.Words[1] ^= 1;
                }

                b.Denominator = b.Numerator * y;
            }
        }
        return 1;
    }

    public static int CheckOrder(uint n, BigNumber g, BigNumber p)
    {
        BigNumber r = (BigNumber)1U;

        for (uint i = 1; i < n; i++)
        {
            r = r * g % p;
            if ((r == (BigNumber)1U))
                return 0;
        }

        return 1;
    }

    public static BigNumber LucasSequence(BigNumber i, BigNumber g, uint p)
    {
        BigNumber a, k, l;

        k = (BigNumber)2u;
        l = (BigNumber)i.Clone();

        for (; p > 1; p--)
        {
            a = i * l - g * k;
            k = l;
            l = a;
        }
        return l;
    }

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

    private static RingElement SquareOf(RingElement h)
    {
        RingElement m = new RingElement(h.Ring);
        m.Words = h.Ring.SquareWords(h.Words);
        h.Ring.Reduce(m.Words);
        return m;
    }

    public new object Clone()
    {
        return new LucasGroup(this);
    }
}
