/*
 * xUnit tests that exercise the library through KeyedSystem, most of them on one shared instance
 * built from row 5. They check group properties, key embedding, signing transcripts and responses,
 * encryption, the parameter search, prime testing and the stream cipher. Each signing test builds
 * a valid case, then changes the message or the public value and expects rejection. The IsInfinity
 * and Mix helpers supply a point test and a deterministic combiner function.
 */
using System.Numerics;
using Xunit;

public class JobTests
{
    // Row 5 has an even total degree (110), where the plain half-trace solves nothing.
    private static readonly KeyedSystem system = new KeyedSystem(5);

    private static bool IsInfinity(ElementPair point)
    {
        // Counts a point as infinity when both coordinates have length 0, which is the zero form
        // of a word array.
        return point.X.Words[0] == 0 && point.Y.Words[0] == 0;
    }

    private static BigInteger Mix(BigInteger value, BigInteger modulus)
    {
        // An affine map reduced by the modulus. Value 1 with modulus 1000 gives 2654448106 % 1000
        // = 106.
        return (value * 2654435761u + 12345u) % modulus;
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    [InlineData(7)]
    [InlineData(8)]
    [InlineData(9)]
    public void TableRowGivesPrimeOrderGenerator(int row)
    {
        // Checks that the order is prime, that it annihilates the generator, and that building the
        // same row twice yields the same generator value.
        var first = new KeyedSystem(row);

        Assert.True(PrimeSieve.IsPrime(first.Order));
        Assert.True(IsInfinity(first.Order * first.Generator));
        Assert.Equal(LucasGroup.ExtractValue(first.Generator), LucasGroup.ExtractValue(new KeyedSystem(row).Generator));
    }

    [Fact]
    public void PublicValueTurnsBackIntoItsPoint()
    {
        BigInteger publicValue = system.Embed(system.RandomUnit());

        // Embedding, then FromValue, then ExtractValue must return the same public value.
        Assert.Equal(publicValue, LucasGroup.ExtractValue(system.FromValue(publicValue)));
    }

    [Fact]
    public void PointsAtZeroAndInfinity()
    {
        ElementPair rootOfB = system.FromValue(1);

        Assert.True(IsInfinity(system.FromValue(0)));
        Assert.Equal(BigInteger.One, LucasGroup.ExtractValue(rootOfB));
        Assert.True(IsInfinity(rootOfB + rootOfB));
        Assert.True(IsInfinity(system.Generator - system.Generator));

        RingElement x = system.Generator.X;
        // Multiplying x by itself and calling Square must give identical word arrays, length
        // included.
        Assert.Equal((x * x).Words, RingElement.Square(x).Words);
    }

    [Fact]
    public void TranscriptChecksWithAndWithoutCombiner()
    {
        BigInteger privateKey = system.RandomUnit();
        BigInteger publicValue = system.Embed(privateKey);
        BigInteger otherValue = system.Embed(system.RandomUnit());

        Transcript plain = system.CreateTranscript(12345, privateKey, null, 0);
        Assert.True(system.CheckTranscript(12345, plain, publicValue, null, 0));
        Assert.False(system.CheckTranscript(12346, plain, publicValue, null, 0));
        Assert.False(system.CheckTranscript(12345, plain, otherValue, null, 0));

        // The same three checks are repeated with Mix and 32 in place of null and 0.
        Transcript mixed = system.CreateTranscript(12345, privateKey, Mix, 32);
        Assert.True(system.CheckTranscript(12345, mixed, publicValue, Mix, 32));
        Assert.False(system.CheckTranscript(12346, mixed, publicValue, Mix, 32));
        Assert.False(system.CheckTranscript(12345, mixed, otherValue, Mix, 32));
    }

    [Fact]
    public void ResponseChecksOnlyItsMessage()
    {
        BigInteger privateKey = system.RandomUnit();
        BigInteger publicValue = system.Embed(privateKey);

        Transcript response = system.CreateResponse(12345, privateKey, Mix);

        Assert.True(system.CheckResponse(12345, response, publicValue, Mix));
        Assert.False(system.CheckResponse(12346, response, publicValue, Mix));
    }

    [Fact]
    public void DecryptFindsTheEncryptedSecret()
    {
        BigInteger privateKey = system.RandomUnit();
        BigInteger secret = system.Encrypt(system.Embed(privateKey), out BigInteger ephemeral);

        Assert.Equal(secret, system.Decrypt(privateKey, ephemeral));
        // A key one larger must yield a different secret, so Decrypt depends on the key.
        Assert.NotEqual(secret, system.Decrypt(privateKey + 1, ephemeral));
    }

    [Fact]
    public void SearchFindsTableRowThatSigns()
    {
        var found = new ParameterSet();

        // Fixed inputs make the search repeatable, so the exact parameter values can be asserted
        // and then used to sign.
        Assert.True(new IrreducibleSearch(9).TrySearch(7, found));
        Assert.Equal(new uint[] { 9, 7, 1, 17, 43, 48, 1 },
            new[] { found.FieldDegree, found.Modulus, found.Step, found.Polynomial, found.Seed, found.Index, found.Multiplier });

        var searched = new KeyedSystem(new ExtendedParameterSet(found));
        BigInteger privateKey = searched.RandomUnit();
        Transcript transcript = searched.CreateTranscript(12345, privateKey, null, 0);
        Assert.True(searched.CheckTranscript(12345, transcript, searched.Embed(privateKey), null, 0));
    }

    [Fact]
    public void SearchRefusesBadModulusAndBits()
    {
        // Modulus 4 and modulus 3 with 9, and modulus 7 with 17, must all be refused.
        Assert.False(new IrreducibleSearch(9).TrySearch(4, new ParameterSet()));
        Assert.False(new IrreducibleSearch(9).TrySearch(3, new ParameterSet()));
        Assert.False(new IrreducibleSearch(17).TrySearch(7, new ParameterSet()));
    }

    [Fact]
    public void SieveFindsAndTestsPrimes()
    {
        var sieve = new PrimeSieve();

        Assert.Equal(new BigInteger(1000003), sieve.NextPrime(1000000));
        Assert.True(PrimeSieve.IsPrime(11));
        Assert.True(PrimeSieve.IsPrime(101));
        Assert.True(PrimeSieve.IsPrime(65537));
        Assert.False(PrimeSieve.IsPrime(100));
        // 29341 = 13 * 37 * 61 is a Carmichael number, which a plain Fermat test would pass.
        Assert.False(PrimeSieve.IsPrime(29341));
        Assert.True(sieve.IsPrimeWithBound(6 * 1000003, out _, 1000));
        Assert.False(sieve.IsPrimeWithBound(2 * 1000003, out _, 2000000));
    }

    [Fact]
    public void StreamCipherTransformsInPlace()
    {
        byte[] data = { 0x48, 0x65, 0x6C, 0x6C, 0x6F };

        byte[] result = StreamCipher.XorStream(new byte[] { 1, 2, 3 }, data);

        // The same array comes back, so XorStream changes its input in place.
        Assert.Same(data, result);
        Assert.Equal(new byte[] { 0xD4, 0x20, 0x8B, 0x8B, 0xA6 }, result);
    }
}
