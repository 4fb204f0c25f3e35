/*
 * Turns one line of space-separated text into a Buff holding a type, a level and a duration, and
 * returns null rather than throwing when the text cannot be read.
 */
using System;

public class Buff
{
    private Buff() { }

    public BuffManager.Type Type { get; private set; }
    public int BuffLevel { get; private set; }
    public TimeSpan Duration { get; private set; }

    /// <summary>
    /// args[0] is the type name, args[1] the level and args[4] the duration in ticks; args[2] and
    /// args[3] are not read. Fewer than five tokens throw inside the try and give null, and "X 2 a
    /// b 600000000" yields level 2 and 60 seconds.
    /// </summary>
    public static Buff Parse(string s)
    {
        try
        {
            string[] args = s.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Buff buff = new Buff();

            BuffManager.Type type;
            if (!BuffManager.ParseBuff(args[0], out type, true))
            {
                return null;
            }

            buff.Type = type;
            buff.BuffLevel = Convert.ToInt32(args[1]);
            buff.Duration = TimeSpan.FromTicks(Convert.ToInt64(args[4]));

            return buff;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning(e.Message + e.StackTrace);
            return null;
        }
    }
}
