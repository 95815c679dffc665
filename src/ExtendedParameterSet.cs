/*
 * Adds the group order and the compressed generator value to a parameter choice. LucasGroup treats
 * a zero Order or Generator as not yet known, computes it and writes it back into this object.
 */
using System;

internal sealed class ExtendedParameterSet : ParameterSet, ICloneable
{
    public BigNumber Sigma;
    public BigNumber Order;
    public BigNumber Generator;

    public ExtendedParameterSet(ParameterSet source)
    {
        FieldDegree = source.FieldDegree;
        Modulus = source.Modulus;
        Step = source.Step;
        Polynomial = source.Polynomial;
        Seed = source.Seed;
        Index = source.Index;
        Multiplier = source.Multiplier;

        Order = 0u;
        Generator = 0u;
        Sigma = 0u;
    }

    private ExtendedParameterSet(ExtendedParameterSet other) : base(other)
    {
        Sigma = other.Sigma.Clone();
        Order = other.Order.Clone();
        Generator = other.Generator.Clone();
    }

    /// <summary>
    /// Hides rather than overrides the base Clone, so which copy is made depends on the static type
    /// of the reference used.
    /// </summary>
    public new object Clone()
    {
        return new ExtendedParameterSet(this);
    }
}
