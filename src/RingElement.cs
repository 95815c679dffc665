/*
 * Wraps a fixed 386-word buffer for one element of a BinaryField and maps the operators onto that
 * field's word routines; products, squares and quotients are reduced after multiplying, sums are
 * not. Words[0] equal to 0 marks the zero element, and Words[1] holds the lowest data word.
 */
using System;

internal sealed class RingElement : ICloneable
{
    public BinaryField Ring;
    public uint[] Words = new uint[386];

    /// <summary>
    /// Points Ring at the result of cloning the original's field, not at the original field object.
    /// </summary>
    private RingElement(RingElement x)
    {
        Ring = (BinaryField)x.Ring.Clone();
        Words = (uint[])x.Words.Clone();
    }

    public RingElement()
    {
        Words[0] = 0;
    }

    public RingElement(BinaryField field)
    {
        Ring = field;
        Words[0] = 0;
    }

    /// <summary>
    /// Equals and GetHashCode stay reference-based, while == and != compare word contents.
    /// </summary>
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    public static bool operator !=(RingElement x, RingElement i)
    {
        return !(BinaryField.WordsEqual(x.Words, i.Words));
    }

    public static bool operator ==(RingElement x, RingElement i)
    {
        return BinaryField.WordsEqual(x.Words, i.Words);
    }

    public static bool operator !=(RingElement x, uint j)
    {
        return (x.Words[0] != 0 || j != 0)
                && (x.Words[1] != 1 || (j != x.Words[1]));
    }

    public static bool operator ==(RingElement x, uint j)
    {
        return (x.Words[0] == 0 && j == 0)
             || (x.Words[1] == 1 && j == x.Words[1]);
    }

    public static RingElement operator +(RingElement x, RingElement i)
    {
        RingElement k = new RingElement(x.Ring);
        k.Words = x.Ring.AddWords(i.Words, x.Words);
        return k;
    }

    public static RingElement operator *(RingElement x, RingElement i)
    {
        RingElement u = new RingElement(x.Ring);
        u.Words = x.Ring.MultiplyWords(i.Words, x.Words);
        x.Ring.Reduce(u.Words);
        return u;
    }

    /// <summary>
    /// Multiplies by the inverse of the divisor, using the divisor's field.
    /// </summary>
    public static RingElement operator /(RingElement x, RingElement i)
    {
        RingElement k = new RingElement(i.Ring);
        var u = i.Ring.InvertWords(i.Words);
        k.Words = i.Ring.MultiplyWords(x.Words, u);
        i.Ring.Reduce(k.Words);
        return k;
    }

    public static RingElement Square(RingElement x)
    {
        RingElement u = new RingElement(x.Ring);
        u.Words = x.Ring.SquareWords(x.Words);
        x.Ring.Reduce(u.Words);
        return u;
    }

    public object Clone()
    {
        return new RingElement(this);
    }
}
