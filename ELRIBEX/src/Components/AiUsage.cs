namespace ELRIBEX.Components
{
    /// <summary>The user's AI requests in the launch data's user section: used so far, limit (-1 = no limit).</summary>
    public class AiUsage
    {
        public int used;
        public int limit;

        public bool IsUnlimited => limit < 0;
        public int Remaining => IsUnlimited ? int.MaxValue : System.Math.Max(0, limit - used);
    }
}
