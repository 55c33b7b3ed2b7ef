/*
 * Animates the two rings of a listening indicator from the Volume property on every rendered
 * frame, hooking CompositionTarget.Rendering only while the control is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELRIBEX.Components.Visuals.CustomAnimatedListening
{
    public partial class ListeningHalo : UserControl
    {
        public static readonly DependencyProperty VolumeProperty =
        DependencyProperty.Register(
            nameof(Volume),
            typeof(double),
            typeof(ListeningHalo),
            new PropertyMetadata(0.0));
        public ListeningHalo()
        {
            InitializeComponent();

            Loaded += (_, _) =>
                CompositionTarget.Rendering += OnRender;

            Unloaded += (_, _) =>
                CompositionTarget.Rendering -= OnRender;
        }

        public double Volume
        {
            get => (double)GetValue(VolumeProperty);
            set => SetValue(VolumeProperty, value);
        }
        private double _smoothedVolume;
        private double _echoPhase;
        private void OnRender(object? sender, EventArgs e)
        {
            if (!IsVisible)
                return;

            // Eases toward Volume by 12% of the gap per frame: a jump from 0 to 1 gives 0.12, then
            // 0.2256.
            _smoothedVolume += (Volume - _smoothedVolume) * 0.12;

            double scale = 1 + _smoothedVolume * 0.35;

            MainRing.RenderTransform =
                new ScaleTransform(scale, scale, 0.5, 0.5);

            // Phase speed grows with loudness, and the sine keeps the echo scale between 1.05 and
            // 1.25.
            _echoPhase += 0.003 + (_smoothedVolume * 0.01);

            double echoScale = 1.15 + Math.Sin(_echoPhase) * 0.1;

            EchoRing.RenderTransform =
                new ScaleTransform(echoScale, echoScale, 0.5, 0.5);

            // For Volume from 0 to 1, the main ring's opacity spans 0.3 to 1 and the echo ring's
            // spans 0.15 to 0.45.
            MainRing.Opacity = 0.3 + _smoothedVolume * 0.7;
            EchoRing.Opacity = 0.15 + _smoothedVolume * 0.3;
        }
    }
}
