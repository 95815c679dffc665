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

        Order = (BigNumber)0u;
        Generator = (BigNumber)0u;
        Sigma = (BigNumber)0u;
    }

    private ExtendedParameterSet(ExtendedParameterSet other) : base(other)
    {
        Sigma = (BigNumber)other.Sigma.Clone();
        Order = (BigNumber)other.Order.Clone();
        Generator = (BigNumber)other.Generator.Clone();
    }

    public new object Clone()
    {
        return new ExtendedParameterSet(this);
    }
}
