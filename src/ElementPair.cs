using System;

internal sealed class ElementPair : ICloneable
{
    public ElementPair(
    )
    {
    }

    private ElementPair(ElementPair s)
    {
        Owner = s.Owner;
        Numerator = (RingElement)s.Numerator.Clone();
        Denominator = (RingElement)s.Denominator.Clone();
    }

    public ElementPair(LucasGroup group)
    {
        Numerator = new RingElement(group);
        Denominator = new RingElement(group);
        Owner = group;
    }

    public static ElementPair operator *(BigNumber u, ElementPair s)
    {
        return LucasGroup.ScalarMultiply(s, u);
    }

    public static ElementPair operator +(ElementPair a, ElementPair b)
    {
        return a.Owner.Add(a, b);
    }

    public static ElementPair operator -(ElementPair a, ElementPair b)
    {
        return a.Owner.Subtract(a, b);
    }

    public object Clone()
    {
        return new ElementPair(this);
    }

    public LucasGroup Owner;
    public RingElement Numerator;
    public RingElement Denominator;
}
