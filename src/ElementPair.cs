/*
 * Holds one point as X and Y ring elements plus the group that owns them. The +, - and scalar *
 * operators all hand off to that group's Add, Subtract and ScalarMultiply, so Owner must be set
 * before any arithmetic.
 */
using System;

internal sealed class ElementPair : ICloneable
{
    public ElementPair(
    )
    {
    }

    /// <summary>
    /// A copy shares the Owner group but clones both coordinates, so later changes to one copy's
    /// words do not reach the other.
    /// </summary>
    private ElementPair(ElementPair s)
    {
        Owner = s.Owner;
        X = (RingElement)s.X.Clone();
        Y = (RingElement)s.Y.Clone();
    }

    public ElementPair(LucasGroup group)
    {
        X = new RingElement(group);
        Y = new RingElement(group);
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
    public RingElement X;
    public RingElement Y;
}
