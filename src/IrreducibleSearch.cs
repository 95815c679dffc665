/*
 * Searches for curve parameters. The constructor finds a primitive polynomial of the given degree,
 * counts curve points for every constant over that field and keeps the smallest constant reaching
 * each count. TrySearch then carries those counts to an odd prime extension degree and looks for a
 * large prime factor of the resulting group order. Polynomials over GF(2) are held as BigNumber
 * bit patterns, bit i standing for x^i, so addition is XOR.
 */
using System;

internal sealed class IrreducibleSearch : ICloneable
{
    private uint degree;

    private uint polynomial;

    private uint lowerBound;

    private uint upperBound;

    /// <summary>
    /// Indexed by point count minus lowerBound; each entry is the smallest constant giving that
    /// count, or 0 when none does.
    /// </summary>
    private uint[] seedTable;

    /// <summary>
    /// Product of the primes below 1000, used with Gcd to strip small factors from a candidate
    /// order in one step.
    /// </summary>
    private BigNumber smallPrimeProduct;

    private IrreducibleSearch()
    { }

    private IrreducibleSearch(IrreducibleSearch x)
    {
      degree = x.degree;
      polynomial = x.polynomial;
      lowerBound = x.lowerBound;
      upperBound = x.upperBound;
      seedTable = (uint[])x.seedTable?.Clone();
      smallPrimeProduct = x.smallPrimeProduct.Clone();
    }

    public IrreducibleSearch(uint bits)
    {
      degree = bits;
      uint size;
      uint root;

      size = 1u << (int)bits;
      // root is 2^⌈bits/2⌉, so lowerBound and upperBound bracket size + 1 by about 2√size on each
      // side, where the point counts fall.
      root = 1u << (int)((bits + 1) / 2);

      // Degrees above 16 leave seedTable null, so TrySearch then returns false.
      if (bits > 16)
      {
        return;
      }

      seedTable = null;

      polynomial = FindPrimitivePolynomial(bits);

      if (polynomial == 0)
      {
        return;
      }

      uint[] pointCounts;

      uint count;

      FieldTables tables = new FieldTables(bits, polynomial);

      lowerBound = size - 2 * root;

      upperBound = size + 2 * root;

      pointCounts = tables.CountPoints();

      seedTable = new uint[upperBound - lowerBound + 1];
      count = lowerBound;
      for (; count <= upperBound; count++)
      {
        seedTable[count - lowerBound] = 0;
      }

      uint seed;
      for (seed = 1; seed < size; seed++)
      {
        count = pointCounts[seed];
        // Seeds are visited in increasing order, so the smallest constant with each count is kept.
        if (seedTable[count - lowerBound] == 0)
        {
          seedTable[count - lowerBound] = seed;
        }
      }

      PrimeSieve sieve = new PrimeSieve(1000);

      smallPrimeProduct = 1u;

      for (uint index = 0; index < sieve.PrimeCount; index++)
      {
        smallPrimeProduct *= sieve.Primes[index];
      }
    }

    /// <summary>
    /// Trial division; 0 and 1 also return true, but TrySearch rejects values below 3 first.
    /// </summary>
    private static bool IsSmallPrime(uint value)
    {
      for (uint divisor = 2; divisor * divisor <= value; divisor++)
      {
        if (value % divisor == 0)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Reduces a GF(2) polynomial by XOR-ing shifted copies of the modulus under its leading bit;
    /// for example x³ (0b1000) mod x² + x + 1 (0b111) gives 0b1000 ^ 0b1110 = 0b110, then 0b110 ^
    /// 0b111 = 1.
    /// </summary>
    private static BigNumber PolyMod(BigNumber value, BigNumber modulus)
    {
      uint top = modulus.BitLength() - 1;

      BigNumber rest = value;
      for (; ; )
      {
        uint length = rest.BitLength();

        if (length <= top)
        {
          break;
        }

        rest = (rest ^ (modulus << (int)(length - top - 1)));
      }

      return rest;
    }

    private static BigNumber PolyMultiply(BigNumber left, BigNumber right)
    {
      BigNumber product = 0u;

      for (uint length = right.BitLength(), bit = 0; bit < length; bit++)
      {
        if (right.GetBit(bit) != 0)
          product ^= left << (int)bit;
      }

      return product;
    }

    private static BigNumber PolyGcd(BigNumber left, BigNumber right)
    {
      BigNumber a = left;

      for (BigNumber b = right; b != 0u; )
      {
        BigNumber t = PolyMod(a, b);
        a = b;
        b = t;
      }

      return a;
    }

    /// <summary>
    /// For degree d, squares x repeatedly so p is x^(2^i) mod poly, and requires gcd(x^(2^i) + x,
    /// poly) = 1 for each i below d; a shared factor means poly has an irreducible factor of degree
    /// dividing i.
    /// </summary>
    private static bool IsIrreducible(BigNumber poly)
    {
      uint top = poly.BitLength() - 1;
      BigNumber p = 2u;

      for (uint i = 1; i < top; ++i)
      {
        p = PolyMod(PolyMultiply(p, p), poly);
        BigNumber y = PolyGcd(p ^ 2u, poly);
        if (y != 1u)
        {
          return false;
        }
      }

      return true;
    }

    private static BigNumber PolyPowMod(BigNumber value, BigNumber exponent, BigNumber modulus)
    {
      var result = (BigNumber)1u;
      for (uint i = 0; i < exponent.BitLength(); ++i)
      {
        if (exponent.GetBit(i) != 0)
          result = PolyMod(PolyMultiply(result, value), modulus);

        value = PolyMod(PolyMultiply(value, value), modulus);
      }
      return result;
    }

    /// <summary>
    /// Tries polynomials of degree bits with constant term 1 in increasing order and accepts the
    /// first irreducible one where x^((2^bits − 1)/d) ≠ 1 for each prime d of 2^bits − 1 found by
    /// trial division; the result drops the leading bit. For bits = 2, 0b101 fails the
    /// irreducibility test and 0b111 passes; since 3 is prime the divisor reaches 3 = size − 1, the
    /// power check is skipped, and 3 is returned.
    /// </summary>
    private uint FindPrimitivePolynomial(uint bits)
    {
      var size = BigNumber.PowerOfTwo(bits);

      for (var candidate = size + 1u; candidate < 2u * size; candidate += 2u)
      {
        if (IsIrreducible(candidate))
        {
          var rest = size - 1u;
          var divisor = (BigNumber)2u;

          for (; ; )
          {
            // A hit here means divisor is a prime factor of 2^bits − 1: if the power is 1 the
            // candidate is not primitive and the break moves on to the next candidate, otherwise
            // every copy of divisor is divided out of rest.
            if (divisor != size - 1u && rest % divisor == 0u)
            {
              if (PolyPowMod(2u, (size - 1u) / divisor, candidate) == 1u)
                break;

              do
              {
                rest /= divisor;
              } while (rest % divisor == 0u);
            }

            if (divisor >= rest)
              return (uint)(candidate - size);

            if (divisor == 2u)
              divisor = 3u;
            else
              divisor += 2u;
            // Once divisor² exceeds rest, rest is 1 or prime, so divisor jumps to rest and the
            // next pass tests it and then ends.
            if (divisor * divisor > rest)
              divisor = rest;
          }
        }
      }

      return 0;
    }

    /// <summary>
    /// modulus is the extension degree and must be an odd prime that does not divide the base
    /// degree. step becomes the smallest s up to modulus / 2 with x^modulus + x^s + 1 irreducible.
    /// </summary>
    public bool TrySearch(uint modulus, ParameterSet x)
    {
      uint step = 1u;

      if (seedTable == null || modulus < 3 || !IsSmallPrime(modulus) || degree % modulus == 0)
        return false;

      while (!IsIrreducible(1u + BigNumber.PowerOfTwo(step) + BigNumber.PowerOfTwo(modulus)))
      {
        step++;

        if (step > modulus / 2)
          return false;
      }

      var bound = (BigNumber)1000u;

      bool found = false;

      // For each count t with a seed, the order over the extension is 2^(degree·modulus) + 1 −
      // V_modulus(trace) with trace = 2^degree + 1 − t, divided by t; small factors are then moved
      // into multiplier until the rest is prime or multiplier passes 65535.
      for (var t = lowerBound; t <= upperBound; t++)
      {
        var totalDegree = degree * modulus;

        var seed = seedTable[t - lowerBound];

        if (seed == 0)
          continue;

        var baseValue = BigNumber.PowerOfTwo(degree);

        var order = BigNumber.PowerOfTwo(totalDegree) + 1u
          - LucasGroup.LucasSequence(baseValue - (t - 1u), baseValue, modulus);

        order /= t;

        var multiplier = (BigNumber)1u;

        var factor = smallPrimeProduct;

        do
        {
          // factor keeps only primes from the previous gcd, so repeated small factors come off
          // over several passes.
          factor = BigNumber.Gcd(order, factor);

          if (factor == 1u)
          {
            // Besides primality, CheckOrder rejects orders modulo which 2^(degree·modulus) has
            // multiplicative order below 10.
            if (!PrimeSieve.IsPrime(order) || LucasGroup.CheckOrder(10u, BigNumber.PowerOfTwo(totalDegree), order) == 0)
              break;

            x.FieldDegree = degree;
            x.Modulus = modulus;
            x.Step = step;
            x.Polynomial = polynomial;
            x.Seed = seed;
            // lowerBound and every count are even, so t − lowerBound is even and halves exactly;
            // LucasGroup rebuilds the count as lower + 2·Index.
            x.Index = (t - lowerBound) / 2;
            x.Multiplier = (uint)multiplier;

            found = true;

            // Raising bound to this order ends the dividing loop for later counts once their order
            // falls to it or below; a result with multiplier 1 returns at once.
            bound = order;

            if (x.Multiplier != 1)
              break;

            return true;
          }

          multiplier *= factor;

          if (multiplier > 65535u)
            break;

          order /= factor;
        } while (!(order <= bound));
      }

      return found;
    }

    public object Clone()
    {
      return new IrreducibleSearch(this);
    }
}
