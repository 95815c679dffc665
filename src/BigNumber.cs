/*
 * Gives BigInteger, which is aliased project-wide as BigNumber, a set of small helper members
 * through C# extension blocks; each helper is a one-line wrapper over a System.Numerics call or a
 * shift.
 */
global using BigNumber = System.Numerics.BigInteger;

using System.Numerics;

internal static class BigNumberExtensions
{
    extension(BigInteger value)
    {
        public BigInteger Clone()
        {
            return value;
        }

        public uint BitLength()
        {
            return (uint)value.GetBitLength();
        }

        public int GetBit(uint index)
        {
            // Shifting and then masking yields 0 or 1. BigInteger shifts are arithmetic, so on a
            // negative value the bits past its length read as 1.
            return (int)((value >> (int)index) & BigInteger.One);
        }

        public static BigInteger PowerOfTwo(uint exponent)
        {
            return BigInteger.One << (int)exponent;
        }

        public static BigInteger Gcd(BigInteger left, BigInteger right)
        {
            return BigInteger.GreatestCommonDivisor(left, right);
        }

        // The modulus is prime: the inverse is value^(modulus - 2).
        public static BigInteger ModInverse(BigInteger number, BigInteger modulus)
        {
            return BigInteger.ModPow(number, modulus - 2, modulus);
        }
    }
}
