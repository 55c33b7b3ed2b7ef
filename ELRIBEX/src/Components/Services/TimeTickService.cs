using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace ELRIBEX.Components.Services
{
    /// <summary>
    /// One UI-thread timer for all time-aware subscribers: each is updated when the time it asked
    /// for has come, then asked again. Due times not after now are moved one second ahead, so a
    /// subscriber that keeps answering a past time is updated once a second, not in a loop.
    /// </summary>
    public static class TimeTickService
    {
        private static readonly Dictionary<ITimeAwareSubscriber, DateTime> _due = new();
        private static DispatcherTimer _timer;

        /// <summary>Adds the subscriber (again: only its due time is recomputed).</summary>
        public static void Subscribe(ITimeAwareSubscriber subscriber)
        {
            if (subscriber == null) return;
            _due[subscriber] = NextTime(subscriber, DateTime.Now);
            Reschedule();
        }

        public static void Unsubscribe(ITimeAwareSubscriber subscriber)
        {
            if (subscriber == null || !_due.Remove(subscriber)) return;
            Reschedule();
        }

        internal static DateTime NextTime(ITimeAwareSubscriber subscriber, DateTime now)
        {
            var next = subscriber.GetNextUpdateTime(now);
            return next <= now ? now.AddSeconds(1) : next;
        }

        private static void Reschedule()
        {
            _timer ??= new DispatcherTimer(DispatcherPriority.Background, Dispatcher.CurrentDispatcher);
            _timer.Stop();
            _timer.Tick -= OnTick;
            if (_due.Count == 0) return;

            DateTime first = DateTime.MaxValue;
            foreach (var t in _due.Values)
                if (t < first) first = t;
            if (first == DateTime.MaxValue) return;

            var wait = first - DateTime.Now;
            // DispatcherTimer takes at most int.MaxValue ms; a far-off time is checked again later.
            if (wait < TimeSpan.Zero) wait = TimeSpan.Zero;
            if (wait > TimeSpan.FromHours(1)) wait = TimeSpan.FromHours(1);
            _timer.Interval = wait;
            _timer.Tick += OnTick;
            _timer.Start();
        }

        private static void OnTick(object sender, EventArgs e)
        {
            var now = DateTime.Now;
            var dueNow = new List<ITimeAwareSubscriber>();
            foreach (var pair in _due)
                if (pair.Value <= now) dueNow.Add(pair.Key);

            foreach (var subscriber in dueNow)
            {
                // an Update may unsubscribe itself
                if (!_due.ContainsKey(subscriber)) continue;
                subscriber.Update();
                if (_due.ContainsKey(subscriber))
                    _due[subscriber] = NextTime(subscriber, DateTime.Now);
            }
            Reschedule();
        }
    }
}
