/*
 * Three choices; SingleAttempt is zero, so an unset value equals it.
 */
namespace ELRIBEX.Components.Enums
{
    public enum SearchUntilType
    {
        SingleAttempt,
        ContinueSearching,
        CancelManually
    }
}
