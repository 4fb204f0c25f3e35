/// <summary>
/// Pairs a parsed QuestReward with an inclusive range of positions it applies to. Range.Parse
/// splits the text on '-' and drops empty parts, so "1-10" gives 1 and 10. Any text that does not
/// yield exactly two parts throws FormatException. IsValueInRange accepts both ends, so 1 and 10
/// are both in range.
/// </summary>
public class WeeklyEventReward
{
    public QuestReward Reward { get; private set; }
    public Range PositionsForReward { get; private set; }

    public static WeeklyEventReward Parse(string range, string reward)
    {
        WeeklyEventReward eventReward = new WeeklyEventReward()
        {
            PositionsForReward = Range.Parse(range),
            Reward = QuestReward.Parse(reward, null)
        };
        return eventReward;
    }

    public class Range
    {
        public int MinValue { get; private set; }
        public int MaxValue { get; private set; }

        public static Range Parse(string s)
        {
            var range = new Range();
            var strs = s.Split(new[]{'-'}, System.StringSplitOptions.RemoveEmptyEntries);
            var l = strs.Length;
            if (l != 2)
            {
                throw new System.FormatException(string.Format("String: {0}", s));
            }
            range.MinValue = System.Convert.ToInt32(strs[0]);
            range.MaxValue = System.Convert.ToInt32(strs[1]);

            return range;
        }

        public bool IsValueInRange(int value)
        {
            return MinValue <= value && value <= MaxValue;
        }
    }

}
