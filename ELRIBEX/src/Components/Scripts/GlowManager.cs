/*
 * Adds a hover glow to WPF elements by animating the opacity of their DropShadowEffect.
 * Registering an element subscribes its mouse enter and leave events, sets the shadow's opacity to
 * 0 and stores an ElementAnim with the duration and peak opacity. Each enter or leave runs Fade,
 * which stops that element's previous storyboard and starts a new one toward the peak or toward 0.
 * Remove unsubscribes and forgets the element, but leaves its Effect and any running storyboard as
 * they are.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace ELRIBEX.Components.Scripts
{
    public class GlowManager
    {
        /// <summary>
        /// Replaces any existing Effect with the given shadow. An element already registered is
        /// left unchanged, including its effect.
        /// </summary>
        public static void Add(FrameworkElement element, int animationDuration, DropShadowEffect dropShadowEffect, double maxOpacity = 1)
        {
            if (elements.ContainsKey(element))
                return;

            element.Effect = dropShadowEffect;

            add(element, animationDuration, maxOpacity);
        }

        /// <summary>
        /// Only unsubscribes and drops the stored settings. The animationDuration argument is not
        /// read.
        /// </summary>
        public static void Remove(FrameworkElement element, int animationDuration)
        {
            if (!elements.ContainsKey(element))
                return;

            element.MouseEnter -= Element_MouseEnter;
            element.MouseLeave -= Element_MouseLeave;

            elements.Remove(element);
        }

        public static void Add(FrameworkElement element, int animationDuration, double maxOpacity = 1)
        {
            if (elements.ContainsKey(element))
                return;

            // This overload depends on a DropShadowEffect already being set on the element,
            // because add casts Effect to that type.
            if (element.Effect == null || !(element.Effect is DropShadowEffect))
                throw new ArgumentException("You should use Add(UIElement element, int animationDuration, DropShadowEffect dropShadowEffect) or add drop shadow effect from start");

            add(element, animationDuration, maxOpacity);
        }

        private static void add(FrameworkElement element, int animationDuration, double maxOpacity = 1)
        {
            element.MouseEnter += Element_MouseEnter;
            element.MouseLeave += Element_MouseLeave;

            ((DropShadowEffect)element.Effect).Opacity = 0;

            // The stored dropShadow is the instance Fade clones whenever the element's Effect has
            // been cleared.
            elements[element] = new ElementAnim
            {
                AnimationDurationMs = animationDuration,
                dropShadow = (DropShadowEffect)element.Effect,
                maxOpacity = maxOpacity
            };
        }

        private static Dictionary<FrameworkElement, ElementAnim> elements = new Dictionary<FrameworkElement, ElementAnim>();

        private class ElementAnim
        {
            public Storyboard storyboard;
            public DropShadowEffect dropShadow;
            public int AnimationDurationMs;
            internal double maxOpacity;
        }

        private static void Fade(FrameworkElement element, bool fadeIn)
        {
            if (element == null)
                return;

            // Hover events normally arrive on the UI thread. A call from another thread is re-run
            // synchronously through the element's dispatcher.
            if (!element.Dispatcher.CheckAccess())
            {
                element.Dispatcher.Invoke(() => Fade(element, fadeIn));
                return;
            }

            var anim = elements[element];
            if (anim == null)
                return;

            if (element.Effect == null)
                element.Effect = (DropShadowEffect)anim.dropShadow.Clone();

            if (anim.storyboard != null)
            {
                // The previous fade is jumped to its end and stopped before the new one starts, so
                // two storyboards never animate the same opacity at once.
                anim.storyboard.SkipToFill();
                anim.storyboard.Stop();
                anim.storyboard = null;
            }

            if (element.Effect == null)
            {
                element.Effect = (DropShadowEffect)anim.dropShadow.Clone();
            }

            // From is fixed rather than read from the current value, so a leave during a
            // half-finished fade-in restarts from maxOpacity. For example, with maxOpacity 0.6 and
            // 200 ms, a fade-in goes from 0 to 0.6 over 200 ms.
            DoubleAnimation animation = new DoubleAnimation()
            {
                From = fadeIn ? 0 : anim.maxOpacity,
                To = fadeIn ? anim.maxOpacity : 0,
                Duration = TimeSpan.FromMilliseconds(anim.AnimationDurationMs)
            };

            Storyboard.SetTarget(animation, element);
            // Targets the opacity of whatever Effect the element holds at this point, which may be
            // the clone set above.
            Storyboard.SetTargetProperty(animation, new PropertyPath("Effect.Opacity"));

            anim.storyboard = new Storyboard();
            anim.storyboard.Children.Add(animation);

            anim.storyboard.Begin();

            elements[element] = anim;
        }

        private static void Element_MouseLeave(object sender, MouseEventArgs e)
        {
            Fade((FrameworkElement)sender, false);
        }

        private static void Element_MouseEnter(object sender, MouseEventArgs e)
        {
            Fade((FrameworkElement)sender, true);
        }
    }
}
