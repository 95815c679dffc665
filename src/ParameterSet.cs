/*
 * Plain record of one curve parameter choice, copied field by field by both constructors: base
 * field degree, extension degree, middle exponent of the extension trinomial, field polynomial
 * without its top bit, curve constant, halved point-count offset and cofactor multiplier.
 */
using System;

internal class ParameterSet : ICloneable
{
    public uint FieldDegree;
    public uint Modulus;
    public uint Step;
    public uint Polynomial;
    public uint Seed;
    public uint Index;
    public uint Multiplier;

    public ParameterSet()
    {
    }

    protected ParameterSet(ParameterSet other)
    {
       FieldDegree = other.FieldDegree;
       Modulus = other.Modulus;
       Step = other.Step;
       Polynomial = other.Polynomial;
       Seed = other.Seed;
       Index = other.Index;
       Multiplier = other.Multiplier;
    }

    public ParameterSet(uint fieldDegree, uint modulus, uint step, uint polynomial,
        uint seed, uint index, uint multiplier)
    {
      FieldDegree = fieldDegree;
      Modulus = modulus;
      Step = step;
      Polynomial = polynomial;
      Seed = seed;
      Index = index;
      Multiplier = multiplier;
    }

    public object Clone()
    {
        return new ParameterSet(this);
    }
}
