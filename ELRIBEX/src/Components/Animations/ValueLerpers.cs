/*
 * Interpolates a value over a number of seconds by subscribing to CompositionTarget.Rendering, so
 * the setter is called once per rendered frame on the UI thread. ValueLerper<T> keeps the timing,
 * pausing, restarting and teardown, and subclasses supply only Interpolate. A lerper runs from
 * construction, stops itself after setting To exactly, and after Dispose it no longer resumes.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media;

namespace ELRIBEX.Components.Animations
{
    public interface IValueLerper : IDisposable
    {
        public void Cancel();
    }

    public abstract class ValueLerper<T> : IValueLerper
    {
        protected abstract T Interpolate(T from, T to, float t);

        public T From { get; protected set; }
        public T To { get; protected set; }
        public float Seconds { get; protected set; }
        public Action<T> SetValue { get; protected set; }

        /// <summary>
        /// Seconds elapsed as of the last frame; after each tick it equals the stopwatch reading.
        /// </summary>
        float age;
        private Stopwatch stopwatch;
        private bool isDisposed = false;

        protected ValueLerper(T from, T to, float seconds, Action<T> setValue)
        {
            this.From = from;
            this.To = to;
            this.Seconds = seconds;
            this.SetValue = setValue;

            stopwatch = Stopwatch.StartNew();
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        /// <summary>
        /// Pausiert die Lerp. ( Muss nur aufgerufen werden, wenn Resume aufgerufen werden soll. )
        /// </summary>
        public void Pause()
        {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            stopwatch.Stop();
        }

        /// <summary>
        /// Setzt die Lerp fort, falls Pause aufgerufen wurde.
        /// </summary>
        public void Resume()
        {
            if (isDisposed)
                return;

            stopwatch.Start();
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }

        private void CompositionTarget_Rendering(object? sender, EventArgs e)
        {
            if (isDisposed)
                return;

            // Delta plus the previous age gives the stopwatch reading, e.g. with Seconds 0.5 a
            // tick at 0.2 s gives progress 0.4.
            var deltaTime = (float)stopwatch.Elapsed.TotalSeconds - age;
            age += deltaTime;

            // Reaching or passing Seconds, including a Seconds of zero or less on the first tick,
            // sets To exactly and unsubscribes, so Interpolate only sees t below 1.
            if (age >= Seconds)
            {
                SetValue(To);
                Cancel();
                return;
            }

            var progress = age / Seconds;
            var lerpedValue = Interpolate(From, To, progress);
            SetValue(lerpedValue);
        }

        public void StartNew(T from, T to, float seconds)
        {
            // Pausing first keeps the frame handler off while the fields are reset; the value is
            // set to from at once, before the first frame.
            Pause();

            SetValue(from);
            this.From = from;
            this.To = to;
            this.Seconds = seconds;
            this.age = 0;
            this.stopwatch = Stopwatch.StartNew();

            Resume();
        }

        public void StartNew(T to, float seconds)
        {
            // Starts from the previous To, not the current value: at 4 during a lerp from 0 to 10,
            // StartNew(20, s) jumps to 10 first.
            StartNew(To, to, seconds);
        }

        public void Fill()
        {
            this.SetValue?.Invoke(To);
        }

        public void Cancel()
        {
            // Removing a handler that is not subscribed has no effect, so repeated calls do
            // nothing more; the lerper is not disposed by this.
            if(!isDisposed)
            {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                this.stopwatch?.Stop();
            }
        }

        public void Dispose()
        {
            if(!isDisposed)
            {
                Cancel();
                // Clearing the stopwatch and setting isDisposed makes Resume and the frame handler
                // return early from now on.
                this.stopwatch = null;
                isDisposed = true;
            }
        }
    }

    public class FloatValueLerper : ValueLerper<float>
    {
        public static FloatValueLerper New(float from, float to, float seconds, Action<float> setValue)
            => new FloatValueLerper(from, to, seconds, setValue);

        public FloatValueLerper(float from, float to, float seconds, Action<float> setValue) : base(from, to, seconds, setValue)
        {
        }

        protected override float Interpolate(float from, float to, float t)
            => from + (to - from) * t;
    }

    public enum EasingType
    {
        Linear,
        EaseIn,
        EaseOut,
        EaseInOut
    }

    public class DoubleValueLerper : ValueLerper<double>
    {
        private readonly EasingType _easingType;

        public static double Lerp(double from, double to, double t)
            => from + (to - from) * t;

        /// <summary>
        /// With four arguments this overload wins over the next, whose easing parameter would be
        /// omitted, and it builds a lerper that keeps the default Linear easing.
        /// </summary>
        public static DoubleValueLerper New(double from, double to, float seconds , Action<double> setValue)
            => new DoubleValueLerper(from, to, seconds, setValue);

        public static DoubleValueLerper New(double from, double to, float seconds, Action<double> setValue, EasingType easingType = EasingType.Linear)
            => new DoubleValueLerper(from, to, seconds, setValue, easingType);

        public DoubleValueLerper(double from, double to, float seconds, Action<double> setValue, EasingType easingType = EasingType.Linear)
            : base(from, to, seconds, setValue)
        {
            _easingType = easingType;
        }

        public DoubleValueLerper(double from, double to, float seconds, Action<double> setValue) : base(from, to, seconds, setValue)
        {
        }

        protected override double Interpolate(double from, double to, float t)
        {
            double easedT = t;
            // Linear has no case and keeps easedT equal to t.
            switch(_easingType)
            {
                case EasingType.EaseIn:
                    easedT = EaseIn(t);
                    break;
                case EasingType.EaseOut:
                    easedT = EaseOut(t);
                    break;
                case EasingType.EaseInOut:
                    easedT = EaseInOut(t);
                    break;
            }

            return Lerp(from, to, easedT);
        }

        private double EaseIn(float t) => t * t;
        private double EaseOut(float t) => 1 - (1 - t) * (1 - t);
        /// <summary>
        /// Quadratic easing: t 0.25 gives 0.125 and t 0.75 gives 1 - 0.5²/2 = 0.875; both halves
        /// give 0.5 at t 0.5.
        /// </summary>
        private double EaseInOut(float t) => t < 0.5 ? 2 * t * t : 1 - Math.Pow(-2 * t + 2, 2) / 2;
    }
}
