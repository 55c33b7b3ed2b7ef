/*
 * Decides whether a support prompt may appear, and records prompt events in the persisted state.
 * Every Mark method saves immediately.
 */
using System;

namespace ELRIBEX.Support
{
    public static class SupportPromptPolicy
    {
        private static readonly TimeSpan GlobalCooldown = TimeSpan.FromDays(5);
        private static readonly TimeSpan SnoozeAfterSupportClick = TimeSpan.FromDays(30);

        public static bool CanShow(Enum reason)
        {
            var state = SupportPromptStateStore.Instance.State;

            // A supporter flag blocks prompts for good, because nothing here clears it.
            if (state.DisablePrompts) return false;

            var now = DateTime.UtcNow;

            // A snooze time still in the future blocks prompts.
            if (state.SnoozeUntilUtc.HasValue && state.SnoozeUntilUtc.Value > now)
                return false;

            // Example: if the last prompt was 3 days ago, then 3 is less than 5, so CanShow
            // returns false. On day 5 or later it returns true.
            if (state.LastPromptUtc.HasValue && (now - state.LastPromptUtc.Value) < GlobalCooldown)
                return false;

            return true;
        }

        public static void MarkShown(Enum reason)
        {
            var state = SupportPromptStateStore.Instance.State;
            state.LastPromptUtc = DateTime.UtcNow;
            state.LastPromptReason = reason.ToString();
            SupportPromptStateStore.Instance.SaveState();
        }

        public static void MarkSupportClicked()
        {
            var state = SupportPromptStateStore.Instance.State;
            // After this, CanShow returns false for 30 days.
            state.SnoozeUntilUtc = DateTime.UtcNow.Add(SnoozeAfterSupportClick);
            SupportPromptStateStore.Instance.SaveState();
        }

        public static void MarkSupporter()
        {
            var state = SupportPromptStateStore.Instance.State;
            state.DisablePrompts = true;
            SupportPromptStateStore.Instance.SaveState();
        }
    }
}
