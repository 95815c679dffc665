using System;
using System.Numerics;

// A caller of the library: a key pair of one table row signs a number and checks it.
internal static class Program
{
    private static void Main(string[] args)
    {
        var system = new KeyedSystem(int.Parse(args[0]));
        BigInteger message = BigInteger.Parse(args[1]);

        BigInteger privateKey = system.RandomUnit();
        BigInteger publicValue = system.Embed(privateKey);
        Transcript transcript = system.CreateTranscript(message, privateKey, null, 0);

        Console.WriteLine("public value: " + publicValue);
        Console.WriteLine("transcript: " + transcript.Challenge + " " + transcript.Response);
        Console.WriteLine("message: " + system.CheckTranscript(message, transcript, publicValue, null, 0));
        Console.WriteLine("message + 1: " + system.CheckTranscript(message + 1, transcript, publicValue, null, 0));
    }
}
