namespace ELRIBEX.Components.Helpers
{
    public static class EnumerableExtensions
    {
        /// <summary>The items that are not null, in order.</summary>
        public static IEnumerable<T> FilterNulls<T>(this IEnumerable<T?> items) where T : class
            => items.Where(x => x != null)!;
    }
}
