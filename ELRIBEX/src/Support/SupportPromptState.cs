/*
 * Persisted prompt history: the last prompt's time and reason, the snooze end, and a permanent off
 * switch.
 */
using System;

namespace ELRIBEX.Support
{
    public sealed class SupportPromptState
    {
        public DateTime? LastPromptUtc { get; set; }
        public string? LastPromptReason { get; set; }

        public DateTime? SnoozeUntilUtc { get; set; }

        public bool DisablePrompts { get; set; } = false;
    }
}
