using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ELRIBEX.Components.Data;
using static ELRIBEX.Components.StartDataGetter;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;

namespace ELRIBEX.New_2026.Supporters
{
    /// <summary>
    /// Caches the user's subscription pushed by the start data loader and tells listeners of
    /// changes.
    /// </summary>
    public static partial class SupporterSystem
    {
        private static UserSupporterInfo lastInfo;
        /// <summary>
        /// Completed by the first subscription push; replaced in InvalidateCache so later waits
        /// block again.
        /// </summary>
        private static TaskCompletionSource _dataReady = new();

        private static event Action<UserSupporterInfo> onUserSupporterInfoChanged;

        /// <summary>
        /// A new subscriber is immediately sent the current lastInfo, which may be null before the
        /// first push.
        /// </summary>
        public static event Action<UserSupporterInfo> OnUserSupporterInfoChanged
        {
            add
            {
                onUserSupporterInfoChanged += value;
                InvokeOnUserSupporterInfoChanged(lastInfo, false);
            }
            remove
            {
                onUserSupporterInfoChanged -= value;
            }
        }

        /// <summary>
        /// fillIfNull swaps null for an empty info, which counts as expired and so not a supporter.
        /// </summary>
        private static void InvokeOnUserSupporterInfoChanged(UserSupporterInfo info, bool fillIfNull)
        {
            if (fillIfNull && info == null)
            {
                info = new();
            }

            var dispatcher = System.Windows.Application.Current?.Dispatcher;

            if (dispatcher != null)
            {
                // Listeners run on the UI thread when an application dispatcher exists.
                dispatcher.BeginInvoke(() => onUserSupporterInfoChanged?.Invoke(info));
            }
            else
            {
                onUserSupporterInfoChanged?.Invoke(info);
            }
        }

        static SupporterSystem()
        {
            // Runs on every subscription push: cache first, then release waiters, then notify.
            Instance.Register(DataType.Subscription, (_, root) =>
            {
                lastInfo = root.subscription;
                // Supporters are never prompted to support again.
                if (lastInfo?.IsSupporter() == true)
                    ELRIBEX.Support.SupportPromptPolicy.MarkSupporter();

                _dataReady.TrySetResult();

                InvokeOnUserSupporterInfoChanged(lastInfo, true);
            });
        }

        /// <summary>
        /// Get the user's supporter information, including tier and expiration.
        /// <para>Waits for the data to be ready, times out after 15 seconds.</para>
        /// </summary>
        /// <returns></returns>
        public static async Task<UserSupporterInfo> GetSupporterInfo()
        {
            if (lastInfo != null)
            {
                return lastInfo;
            }


            // Waits at most 15 seconds for the first push; on timeout lastInfo may still be null.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));

            try
            {
                await _dataReady.Task.WaitAsync(cts.Token);

                return lastInfo;
            }
            catch (OperationCanceledException)
            {
                return lastInfo;
            }
        }

        public static async Task<bool> IsSupporter(SupporterTiers tier = SupporterTiers.Supporter)
        {
            UserSupporterInfo data = await GetSupporterInfo();
            // Null info, for example after a timeout, counts as not a supporter.
            return data?.IsSupporter(tier) ?? false;
        }

        /// <summary>
        /// Returned the cached value of IsSupporter.
        /// <para>Wait for the data to be synced by using IsSupporter() instead.</para>
        /// </summary>
        /// <param name="tier"></param>
        /// <returns></returns>
        public static bool IsSupporterCached(SupporterTiers tier = SupporterTiers.Supporter)
        {
            // Does not wait; returns false until the data has arrived.
            return lastInfo?.IsSupporter(tier) ?? false;
        }

        /// <summary>
        /// Invalidates the cached data, so the next GetSupporterInfo call waits for fresh data.
        /// </summary>
        public static void InvalidateCache()
        {
            lastInfo = null;
            _dataReady = new(); // reset so GetSupporterInfo waits again after an explicit sync
            // Listeners receive an empty info, not null, so they show a non-supporter until fresh
            // data arrives.
            InvokeOnUserSupporterInfoChanged(lastInfo, true);
        }
    }
}
