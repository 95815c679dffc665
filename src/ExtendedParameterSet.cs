using System;

internal sealed class ExtendedParameterSet : ParameterSet, ICloneable
{
    public BigNumber Sigma;
    public BigNumber Tau;
    public BigNumber Rho;

    public ExtendedParameterSet(ParameterSet source)
    {
        FieldDegree = source.FieldDegree;
        Modulus = source.Modulus;
        Step = source.Step;
        Rank = source.Rank;
        Seed = source.Seed;
        Index = source.Index;
        Multiplier = source.Multiplier;

        Tau = (BigNumber)0u;
        Rho = (BigNumber)0u;
        Sigma = (BigNumber)0u;
    }

    private ExtendedParameterSet(ExtendedParameterSet other) : base(other)
    {
        Sigma = (BigNumber)other.Sigma.Clone();
        Tau = (BigNumber)other.Tau.Clone();
        Rho = (BigNumber)other.Rho.Clone();
    }

    public new object Clone()
    {
        return new ExtendedParameterSet(this);
    }
}
