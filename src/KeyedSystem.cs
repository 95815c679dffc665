/*
 * Wraps a curve group built from one of ten fixed parameter rows with key operations. NextUInt and
 * RandomUnit draw secret scalars, Embed turns a private scalar into a compressed public value,
 * Encrypt and Decrypt derive a matching shared x-coordinate, and two create/check pairs sign and
 * verify. Public points are passed as compressed values from ExtractValue and read back with
 * FromValue.
 */
using System;
using System.Security.Cryptography;

internal sealed class KeyedSystem : LucasGroup
{
    private static uint orderBitLength;

    public KeyedSystem(int n)
      : this(new ExtendedParameterSet(ParameterTable[n]))
    {

    }

    private RandomNumberGenerator random = RandomNumberGenerator.Create();

    public KeyedSystem(ExtendedParameterSet x)
        : base(x)
    {
      orderBitLength = Order.BitLength();
    }

    /// <summary>
    /// Each row gives FieldDegree, Modulus, Step, Polynomial, Seed, Index and Multiplier in
    /// constructor order; Order and Generator are derived when the group is built.
    /// </summary>
    private static ParameterSet[] ParameterTable =
    {
        new ParameterSet(9, 7, 1, 17, 43, 48, 1),
        new ParameterSet(12, 7, 1, 83, 0x801, 10, 1),
        new ParameterSet(13, 7, 1, 27, 124, 52, 1),
        new ParameterSet(15, 7, 1, 3, 977, 110, 1),
        new ParameterSet(16, 7, 1, 45, 2902, 6, 1),

        new ParameterSet(10, 11, 2, 9, 139, 34, 1),
        new ParameterSet(12, 11, 2, 83, 2083, 66, 1),
        new ParameterSet(13, 11, 2, 27, 773, 48, 1),
        new ParameterSet(14, 11, 2, 43, 146, 40, 1),
        new ParameterSet(10, 17, 3, 9, 48, 28, 1)
    };

    public uint NextUInt(uint limit)
    {
      if (limit == 0u)
        return 0u;

      byte[] buffer = new byte[4];
      // Rejection sampling: bound is the largest multiple of limit not above uint.MaxValue, so
      // values below it map evenly onto 0..limit − 1.
      uint bound = uint.MaxValue - uint.MaxValue % limit;
      uint value;
      do
      {
        random.GetBytes(buffer);
        value = BitConverter.ToUInt32(buffer, 0);
      }
      while (value >= bound);

      return value % limit;
    }

    /// <summary>
    /// Appends 15-bit chunks until the value reaches Order, then maps it into 2..Order − 2.
    /// </summary>
    public BigNumber RandomUnit()
    {
      BigNumber value = 0u;

      for (; value < this.Order; value = (value << 15) + this.NextUInt(32768u))
      {
      }

      value = 2u + value % (this.Order - 3u);

      return value;
    }

    public BigNumber Embed(BigNumber privateKey)
    {
      return ExtractValue(privateKey * this.Generator);
    }

    /// <summary>
    /// With public value P = d·G, this returns x(k·d·G) and the ephemeral k·G, and Decrypt(d,
    /// ephemeral) computes x(d·k·G), the same number.
    /// </summary>
    public BigNumber Encrypt(BigNumber value, out BigNumber ephemeral)
    {
      BigNumber k = RandomUnit();
      ephemeral = ExtractValue(k * Generator);
      return ExtractX(k * this.FromValue(value));
    }

    public BigNumber Decrypt(BigNumber key, BigNumber value)
    {
      ElementPair point = key * this.FromValue(value);
      return ExtractX(point);
    }

    public Transcript CreateTranscript(BigNumber message, BigNumber privateKey, Combiner combiner, uint bits)
    {
      Transcript transcript = new Transcript();
      BigNumber nonce;

      do
      {
        nonce = RandomUnit();
        BigNumber x = ExtractX(nonce * Generator);

        // Challenge feeds x(nonce·G) plus the message through combiner and reduces it mod 2^bits −
        // 1, or just sums mod Order when combiner is null; a zero challenge forces a fresh nonce.
        transcript.Challenge = combiner != null ? combiner(x + message, this.Order) % (BigNumber.PowerOfTwo(bits) - 1u) : ((x + message) % this.Order);
      }
      while (transcript.Challenge == 0u);

      transcript.Response = (nonce + privateKey * transcript.Challenge) % this.Order;
      return transcript;
    }

    public bool CheckTranscript(BigNumber message, Transcript transcript, BigNumber publicValue, Combiner combiner, uint bits)
    {
      // With Response = nonce + d·Challenge and public value d·G, this point is nonce·G, so s is
      // the x used at signing and the recomputed challenge matches.
      var s = ExtractX(transcript.Response * Generator - transcript.Challenge * this.FromValue(publicValue));
      var v = combiner != null ? combiner(message + s, this.Order) % (BigNumber.PowerOfTwo(bits) - 1u) : ((message + s) % this.Order);

      return v == transcript.Challenge;
    }

    public Transcript CreateResponse(BigNumber message, BigNumber privateKey, Combiner combiner)
    {
      Transcript transcript = new Transcript();
      BigNumber nonce;

      do
      {
        nonce = RandomUnit();
        BigNumber x = ExtractX(nonce * Generator);
        transcript.Challenge = x % this.Order;
      }
      while (transcript.Challenge == 0u);

      // Response = nonce⁻¹·(H(message) + d·Challenge) mod Order, where H is combiner, which must
      // not be null here.
      transcript.Response = BigNumber.ModInverse(nonce, this.Order) * (combiner(message, this.Order) + privateKey * transcript.Challenge) % this.Order;
      return transcript;
    }

    public bool CheckResponse(BigNumber message, Transcript transcript, BigNumber publicValue, Combiner combiner)
    {
      // first·G + second·P equals Response⁻¹·(H + d·Challenge)·G = nonce·G when P = d·G, so its x
      // mod Order reproduces Challenge.
      BigNumber inverse = BigNumber.ModInverse(transcript.Response, this.Order);
      BigNumber first = combiner(message, this.Order) * inverse % this.Order;

      BigNumber second = transcript.Challenge * inverse % this.Order;
      BigNumber check = ExtractX(first * Generator + second * this.FromValue(publicValue)) % this.Order;
      return check == transcript.Challenge;
    }

    public delegate BigNumber Combiner(BigNumber value, BigNumber modulus);
}
