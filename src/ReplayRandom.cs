/// <summary>
/// Repeatable numbers: the same seed gives the same sequence on every machine (xorshift32), which
/// System.Random does not promise.
/// </summary>
public static class ReplayRandom
{
    static int s_Seed;
    static uint s_State = 2463534242;

    /// <summary>
    /// Setting the seed restarts the sequence. Xorshift can't leave state 0, so 0 is replaced.
    /// </summary>
    public static int seed
    {
        get => s_Seed;
        set { s_Seed = value; s_State = value == 0 ? 2463534242 : (uint)value; }
    }

    /// <summary>
    /// A number from min up to, but not including, max; min when the range is empty.
    /// </summary>
    public static int Range(int min, int max)
    {
        s_State ^= s_State << 13;
        s_State ^= s_State >> 17;
        s_State ^= s_State << 5;
        return max <= min ? min : min + (int)(s_State % (uint)(max - min));
    }
}
