/*
 * Each Start cancels any run still waiting and schedules a new one with a fresh token, so only the
 * latest Start's action fires.
 */
namespace ELRIBEX.Components.Scripts
{
    /// <summary>
    /// Runs an action once after a delay unless it is cancelled first.
    /// </summary>
    public sealed class DelayedExecution : IDisposable
    {
        private readonly Func<Task> action;
        private readonly int delayMs;
        private CancellationTokenSource? cancellation;

        private DelayedExecution(Func<Task> action, int delayMs)
        {
            this.action = action;
            this.delayMs = delayMs;
        }

        public static DelayedExecution New(Func<Task> action, int delayMs, bool autoStart)
        {
            var execution = new DelayedExecution(action, delayMs);
            if (autoStart)
                execution.Start();
            return execution;
        }

        public void Start()
        {
            // Cancelling before the token source is replaced stops an earlier waiting run from
            // firing as well.
            Cancel();
            var token = (cancellation = new CancellationTokenSource()).Token;
            _ = Task.Run(async () =>
            {
                // A cancel during the wait makes this delay throw, so the action never runs.
                await Task.Delay(delayMs, token);
                await action();
            }, token);
        }

        /// <summary>
        /// Once the delay has passed, cancelling no longer stops an action that has already
        /// started.
        /// </summary>
        public void Cancel() => cancellation?.Cancel();

        public void Dispose() => Cancel();
    }
}
