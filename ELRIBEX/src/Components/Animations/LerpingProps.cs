/*
 * Two properties that move toward a newly assigned target over Seconds instead of jumping, by
 * running a lerper whose per-step callback stores the current value and raises PropertyChanged and
 * the change event. Reading the property returns the current value, not the target, and setting
 * the same target again is ignored even while a lerp is running.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace ELRIBEX.Components.Animations
{
    public class LerpingColorProp : INotifyPropertyChanged
    {
        protected void NotifyPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<Color> OnColorChanged;
        private Color targetColor = Colors.Transparent;

        public Color TargetColor => targetColor;
        /// <summary>
        /// Read only when a new target is set, so it must be assigned before the target for it to
        /// take effect.
        /// </summary>
        public float Seconds { get; set; }

        public Color Color
        {
            get => currentColor;
            set
            {
                // Compared with the target, not the current value; the new lerper starts from
                // wherever the colour is now.
                if (targetColor != value)
                {
                    targetColor = value;
                    lerper?.Cancel();
                    lerper?.Dispose();

                    lerper = ColorValueLerper.New(currentColor, value, Seconds,
                        c =>
                        {
                            currentColor = c;
                            NotifyPropertyChanged(nameof(Color));
                            OnColorChanged?.Invoke(Color);

                            // Once the callback sees the target itself, the lerper is stopped and
                            // released.
                            if (c == targetColor)
                            {
                                lerper?.Cancel();
                                lerper?.Dispose();
                            }
                        });
                }
            }
        }

        private Color currentColor = Colors.Transparent;
        private ColorValueLerper lerper;
    }

    public class LerpingDoubleProp : INotifyPropertyChanged
    {
        protected void NotifyPropertyChanged(string propertyName)
    => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<double> OnColorChanged;

        private double targetColor;

        public float Seconds { get; set; }

        public double Value
        {
            get => currentColor;
            set
            {
                if (targetColor != value)
                {
                    targetColor = value;
                    lerper?.Cancel();
                    // Fill pushes the old lerper's end value through its callback first, so a
                    // retarget snaps to the previous target: lerping 0 to 10, setting 20 at 4
                    // jumps to 10, then eases from 10 to 20.
                    lerper?.Fill();
                    lerper?.Dispose();

                    lerper = DoubleValueLerper.New(currentColor, value, Seconds,
                        c =>
                        {
                            currentColor = c;
                            NotifyPropertyChanged(nameof(Value));
                            OnColorChanged?.Invoke(Value);

                            if (c == targetColor)
                            {
                                lerper?.Cancel();
                                lerper?.Dispose();
                            }
                        }, EasingType.EaseInOut);
                }
            }
        }

        private double currentColor;
        private DoubleValueLerper lerper;
    }
}
