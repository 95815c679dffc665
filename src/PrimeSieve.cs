/*
 * Sieves the primes below a limit once, then reuses that list to pre-filter candidates: NextPrime
 * and NextSafePrime sieve windows of upcoming numbers before running IsPrime, and IsPrimeWithBound
 * strips small factors first. IsPrime pairs Fermat tests to bases 2, 3, 5 and 7 with 100
 * Rabin–Miller rounds on random witnesses.
 */
using System;

internal sealed class PrimeSieve
{
    public uint PrimeCount;

    public uint[] Primes;

    public PrimeSieve()
        : this(2000)
    {

    }

    /// <summary>
    /// Marks only indexes below limit, so limit itself stays set and stops the counting loop; for
    /// limit 10 the result is 2, 3, 5 and 7. limit must be at least 2 or sieve[2] is out of range.
    /// </summary>
    public PrimeSieve(uint limit)
    {
        uint candidate = 2;

        var sieve = new sbyte[limit + 1];

        for (uint index = 0; index <= limit; index++)
        {
            sieve[index] = 1;
        }

        PrimeCount = 0;

        for (; ; candidate++)
        {
            while (sieve[candidate] == 0)
                candidate++;

            if (candidate == limit)
                break;

            PrimeCount++;

            for (uint index = candidate * 2; index < limit; index += candidate)
            {
                sieve[index] = 0;
            }
        }

        Primes = new uint[PrimeCount];

        PrimeCount = 0;

        for (candidate = 2; candidate < limit; candidate++)
        {
            if (sieve[candidate] != 0)
            {
                Primes[PrimeCount] = candidate;
                PrimeCount++;
            }
        }
    }

    /// <summary>
    /// Each pass marks offsets i where start + i has a small prime factor, then tests the rest in
    /// order while start advances, so index i always matches the current start; the first survivor
    /// passing IsPrime is returned.
    /// </summary>
    public BigNumber NextPrime(BigNumber start)
    {
        uint window = 1000;
        var candidates = new sbyte[window];

        for (; ; )
        {
            uint index = 0;

            for (; index < window; index++)
            {
                candidates[index] = 1;
            }

            for (index = 0; index < PrimeCount; index++)
            {
                uint prime = Primes[index];

                // offset is the distance to the next multiple of prime, 0 when start is one: start
                // 10 and prime 3 give 10 mod 3 = 1 and offset 2, pointing at 12.
                uint offset = (uint)(start % prime);

                if (offset != 0)
                    offset = prime - offset;

                for (; offset < window; offset += prime)
                {
                    candidates[offset] = 0;
                }
            }

            for (index = 0; index < window; index++)
            {
                if (candidates[index] != 0 && IsPrime(start))
                {
                    return start;
                }

                start += 1u;
            }
        }
    }

    /// <summary>
    /// Divides small prime factors into cofactor: returns true once value equals the prime being
    /// removed, false as soon as the rest drops below bound, otherwise IsPrime on what remains.
    /// </summary>
    public bool IsPrimeWithBound(BigNumber value, out BigNumber cofactor, BigNumber bound)
    {
        cofactor = 1u;

        for (uint index = 0; index < PrimeCount; index++)
        {
            uint prime = Primes[index];

            while (value % prime == 0u)
            {
                if (value == prime)
                    return true;

                value /= prime;
                cofactor *= prime;

                if (value < bound)
                    return false;
            }
        }

        return IsPrime(value);
    }

    private BigNumber NextSafePrime(BigNumber start)
    {
        return NextSafePrime(start, 0u);
    }

    /// <summary>
    /// Looks for start with both start and 2·start + 1 prime; highCandidates covers 2·start + 1
    /// onward, so slot 2i stands for 2·(start + i) + 1. The cheap base-2 tests run before the full
    /// IsPrime checks.
    /// </summary>
    private BigNumber NextSafePrime(BigNumber start, BigNumber limit)
    {
        uint window = 40000;
        var lowCandidates = new sbyte[window];
        var highCandidates = new sbyte[2 * window];

        for (; ; )
        {
            uint index = 0;

            for (; index < window; index++)
            {
                lowCandidates[index] = 1;
            }

            index = 0;

            for (; index < 2 * window; index++)
            {
                highCandidates[index] = 1;
            }

            index = 0;

            for (; index < PrimeCount; index++)
            {
                uint prime = Primes[index];

                uint offset = (uint)(start % prime);

                if (offset != 0)
                    offset = prime - offset;

                for (; offset < window; offset += prime)
                {
                    lowCandidates[offset] = 0;
                }

                offset = (uint)((start * 2u + 1u) % prime);

                if (offset != 0)
                    offset = prime - offset;

                for (; offset < 2 * window; offset += prime)
                {
                    highCandidates[offset] = 0;
                }
            }

            index = 0;

            for (; index < window; index++)
            {
                if ((lowCandidates[index] != 0)
                    && (highCandidates[index * 2] != 0)
                    && (PassesBase2Test(start))
                    && (PassesBase2Test(start * 2u + 1u))
                    && (IsPrime(start))
                    && (IsPrime(start * 2u + 1u)))
                {
                    return start;
                }

                start += 1u;
            }
        }
    }

    public static bool PassesBase2Test(BigNumber number)
    {
        return BigNumber.ModPow(2u, number - 1u, number) == 1u;
    }

    /// <summary>
    /// Fermat checks to four bases; a number equal to one of the bases gives 0 and returns false.
    /// </summary>
    public static bool PassesSmallBases(BigNumber number)
    {
        uint[] bases = new uint[]
    {
        2, 3, 5, 7
    };

        for (uint index = 0; index < bases.Length; index++)
        {
            if (BigNumber.ModPow(bases[index], number - 1u, number) != 1u)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Builds a value in base 32767 until it reaches number, then reduces it into 0..number − 1.
    /// </summary>
    public static BigNumber RandomBelow(BigNumber number)
    {
        BigNumber value = 0u;

        var random = Random.Shared;
        while (value < number)
            value = value * 32767u + random.Next(32767);

        return value % number;
    }

    /// <summary>
    /// Writes number − 1 as odd·2^shifts; a round passes only if x starts at 1 or number − 1 or
    /// reaches number − 1 within shifts − 1 squarings, and reaching 1 first means composite.
    /// </summary>
    public static bool PassesRabinMiller(BigNumber number)
    {
        uint rounds = 100;
        uint shifts = 0;

        BigNumber odd = number - 1u;

        while (odd % 2u == 0u)
        {
            shifts++;
            odd /= 2u;
        }

        for (uint k = 1; k <= rounds; ++k)
        {
            // Witnesses lie in 1..number − 1.
            BigNumber witness = 1u + RandomBelow(number - 1u);

            BigNumber x = BigNumber.ModPow(witness, odd, number);

            if (x == 1u || x == (number - 1u))
            {
                continue;
            }
            else
            {
                for (uint step = 1; ; ++step)
                {
                    if (step == shifts)
                        return false;

                    x = x * x % number;

                    if (x == (number - 1u))
                    {
                        break;
                    }
                    if (x == 1u)
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public static bool IsPrime(BigNumber number)
    {
        return (PassesSmallBases(number) && PassesRabinMiller(number));
    }
}
