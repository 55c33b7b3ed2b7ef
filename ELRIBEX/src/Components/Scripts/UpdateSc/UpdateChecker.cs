/*
 * Tracks the result of the last update check and notifies subscribers about it. CheckForUpdate
 * fetches update data from StartDataGetter and passes it to SetUpdate. SetUpdate marks an update
 * as available when the newest changelog version is newer than App.Version, caches the result and
 * raises OnUpdate. Reading LastCheckedUpdateArgs before any check can build that result from start
 * data that has already been fetched.
 */
namespace ELRIBEX.Components.Scripts.UpdateSc
{
    public static class UpdateChecker
    {
        public static bool IsCheckingUpdates { get; private set; }
        private static UpdateEventArgs? lastCheckedUpdateArgs;
        /// <summary>
        /// A read can call SetUpdate and so raise OnUpdate as a side effect.
        /// </summary>
        public static UpdateEventArgs? LastCheckedUpdateArgs => lastCheckedUpdateArgs ?? GetFetched();

        public static void RegisterOnUpdate(Action<UpdateEventArgs> action)
        {
            // A new subscriber gets the cached result at once, before being added, so it does not
            // miss an earlier check.
            if (LastCheckedUpdateArgs != null)
            {
                action.Invoke(LastCheckedUpdateArgs);
            }
            OnUpdate += action;
        }

        private static UpdateEventArgs? GetFetched()
        {
            var update = StartDataGetter.Instance?.Data?.update;
            if (update != null)
            {
                SetUpdate(update);
                return lastCheckedUpdateArgs;
            }
            return null;
        }

        public static async Task CheckForUpdate(bool forceGet)
        {
            IsCheckingUpdates = true;

            var update = await StartDataGetter.Instance.GetUpdate(forceGet);
            SetUpdate(update);

            IsCheckingUpdates = false;
        }

        private static void SetUpdate(UpdateData? update)
        {
            UpdateEventArgs eventArgs = new UpdateEventArgs
            {
                Data = update
            };

            var latest = update?.UpdateChangeLog?.GetLatest();
            // A missing changelog, or an empty one, leaves latest null and UpdateAvailable false.
            eventArgs.UpdateAvailable = latest.HasValue &&
                UpdateEx.IsNewer(latest, App.Version);

            lastCheckedUpdateArgs = eventArgs;
            OnUpdate?.Invoke(eventArgs);
        }

        public static void DownloadUpdate()
        {
            // The updater flag is set before the restart so that it takes effect during the
            // restart.
            App.StartUpdater = true;
            App.Restart(false);
        }

        private static event Action<UpdateEventArgs> OnUpdate;
    }
}
