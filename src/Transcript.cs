/// <summary>
/// Holds the challenge and response numbers produced and checked by KeyedSystem's signing methods.
/// </summary>
internal sealed class Transcript
{
    public BigNumber Challenge = new BigNumber();
    public BigNumber Response = new BigNumber();
}
