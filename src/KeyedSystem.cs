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

    public BigNumber RandomUnit()
    {
      BigNumber n1 = (BigNumber)0u;

      for (; n1 < this.Order; n1 = (n1 << 15) + (BigNumber)this.NextUInt(32768u))
      {
      }

      n1 = (BigNumber)2u + n1 % (this.Order - (BigNumber)3u);

      return n1;
    }

    public BigNumber Embed(BigNumber n)
    {
      return ExtractValue(n * this.Generator);
    }

    public BigNumber Encrypt(BigNumber value, out BigNumber ephemeral)
    {
      BigNumber k = RandomUnit();
      ephemeral = ExtractValue(k * Generator);
      return ComputeTrace(k * this.FromValue(value));
    }

    public BigNumber Decrypt(BigNumber key, BigNumber value)
    {
      ElementPair point = key * this.FromValue(value);
      return ComputeTrace(point);
    }

    public Transcript CreateTranscript(BigNumber n, BigNumber j, Combiner combiner, uint bits)
    {
      Transcript wv = new Transcript();
      BigNumber nonce;

      do
      {
        nonce = RandomUnit();
        BigNumber trace = ComputeTrace(nonce * Generator);

        wv.Challenge = combiner != null ? combiner(trace + n, this.Order) % (BigNumber.PowerOfTwo(bits) - (BigNumber)1u) : ((trace + n) % this.Order);
      }
      while (wv.Challenge == (BigNumber)0u);

      wv.Response = (nonce + j * wv.Challenge) % this.Order;
      return wv;
    }

    public bool CheckTranscript(BigNumber message, Transcript transcript, BigNumber publicValue, Combiner combiner, uint bits)
    {
      var s = ComputeTrace(transcript.Response * Generator - transcript.Challenge * this.FromValue(publicValue));
      var v = combiner != null ? combiner(message + s, this.Order) % (BigNumber.PowerOfTwo(bits) - (BigNumber)1u) : ((message + s) % this.Order);

      return v == transcript.Challenge;
    }

    public Transcript CreateResponse(BigNumber n, BigNumber j, Combiner combiner)
    {
      Transcript wv = new Transcript();
      BigNumber nonce;

      do
      {
        nonce = RandomUnit();
        BigNumber trace = ComputeTrace(nonce * Generator);
        wv.Challenge = trace % this.Order;
      }
      while (wv.Challenge == (BigNumber)0u);

      wv.Response = BigNumber.ModInverse(nonce, this.Order) * (combiner(n, this.Order) + j * wv.Challenge) % this.Order;
      return wv;
    }

    public bool CheckResponse(BigNumber message, Transcript transcript, BigNumber publicValue, Combiner combiner)
    {
      BigNumber inverse = BigNumber.ModInverse(transcript.Response, this.Order);
      BigNumber first = combiner(message, this.Order) * inverse % this.Order;

      BigNumber second = transcript.Challenge * inverse % this.Order;
      BigNumber check = ComputeTrace(first * Generator + second * this.FromValue(publicValue)) % this.Order;
      return check == transcript.Challenge;
    }

    public delegate BigNumber Combiner(BigNumber value, BigNumber modulus);
}
