/*
 * Broadcasts values to subscribers and replays the last raised non-null value to each new
 * registration.
 */
using System;

namespace ELRIBEX.Components.Scripts
{
    public class EventBus<T>
    {
        public event Action<T> Event;

        private T _lastValue;

        public void Raise(T value)
        {
            Event?.Invoke(value);
            _lastValue = value;
        }

        public void Register(Action<T> onUpdate)
        {
            Event += onUpdate;

            // For non-nullable value types this test is always true, so a new handler receives
            // default(T) even before any Raise.
            if (_lastValue != null)
                onUpdate(_lastValue);
        }

        public void Unregister(Action<T> onUpdate)
        {
            Event -= onUpdate;
        }
    }
}
