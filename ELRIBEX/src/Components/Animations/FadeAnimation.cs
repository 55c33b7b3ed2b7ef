/*
 * Fades WPF elements in and out by animating Opacity with a Storyboard, and tracks the storyboard
 * last started for each element in two static dictionaries: one holds the storyboard, the other
 * its direction. Fade decides from the current Visibility and direction whether a fade is needed
 * at all. FadeIn and FadeOut stop any tracked storyboard, start and record a new one, and their
 * Completed handlers remove both entries, so after a fade completes IsFadingIn, IsFadingOut and
 * GetStoryboard report nothing for that element. Calls from other threads are passed to the
 * application dispatcher and run there synchronously.
 */
using ELRIBEX.Components;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace ELRIBEX.Components.Animations
{
    public static class FadeAnimation
    {
        /// <summary>
        /// Holds the storyboard most recently started for each element, so the next fade can stop
        /// it; an entry stays until a Completed handler removes it.
        /// </summary>
        private static Dictionary<FrameworkElement, Storyboard> elements = new Dictionary<FrameworkElement, Storyboard>();
        /// <summary>
        /// Direction of the tracked fade, true for a fade-in and false for a fade-out; read only
        /// together with elements.
        /// </summary>
        private static Dictionary<FrameworkElement, bool> fadingIn = new Dictionary<FrameworkElement, bool>();

        /// <summary>
        /// Starts a fade only when the visibility has to change, and returns null when the element
        /// is already in the requested state. A running fade-out counts as hidden, although it has
        /// made the element Visible. A fade-out here always ends Collapsed.
        /// </summary>
        public static Storyboard Fade(
            this FrameworkElement element,
            bool isVisible,
            int animationDuration = 200,
            Action? OnCompleted = null,
            IEasingFunction? easingFunction = null)
        {
            if (isVisible && (element.Visibility != Visibility.Visible || element.IsFadingOut()))
                return element.FadeIn(animationDuration, 1.0f, OnCompleted, easingFunction);

            // A second call during a fade-out also lands here, since the element stays Visible
            // while fading, and it restarts the fade-out from full opacity.
            if (!isVisible && element.Visibility != Visibility.Collapsed)
                return element.FadeOut(animationDuration, 1.0f, Visibility.Collapsed, OnCompleted, easingFunction);

            // Reached when the request matches the current state, e.g. fading in an element that
            // is Visible and not fading out, which includes one already fading in.
            return null;
        }

        public static Storyboard GetStoryboard(this FrameworkElement element)
        {
            if (elements.TryGetValue(element, out var storyboard))
                return storyboard;

            return null;
        }

        public static bool IsFadingIn(this FrameworkElement element)
        {
            // Both dictionaries must hold the element; a completed fade has removed it from both,
            // so this then returns false.
            return elements.ContainsKey(element) && fadingIn.TryGetValue(element, out var i) && i == true;
        }

        public static bool IsFadingOut(this FrameworkElement element)
        {
            return elements.ContainsKey(element) && fadingIn.TryGetValue(element, out var i) && i == false;
        }

        public static Storyboard FadeIn(this FrameworkElement element,  int animationDuration = 200, float MaxOpacity = 1f, Action? OnCompleted = null, IEasingFunction? easingFunction = null)
        {
            // Invoke blocks until the UI thread has run the nested call, so the storyboard it
            // created can be returned from here.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Storyboard sb = null;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    sb = element.FadeIn(animationDuration, MaxOpacity, OnCompleted, easingFunction);
                });
                return sb;
            }

            // Stopping the tracked storyboard ends its animation of Opacity; as the new fade
            // starts From 0, an element halted at opacity 0.5 mid fade-out jumps to 0 and then
            // rises to MaxOpacity.
            if (elements.TryGetValue(element, out var storyboard1) && storyboard1 is not null)
            {
                storyboard1.SkipToFill();
                storyboard1.Stop();
                storyboard1.SkipToFill();
                storyboard1.Stop();
            }

            var fadeInAnimation = new DoubleAnimation
            {
                From = 0,
                To = MaxOpacity,
                Duration = TimeSpan.FromMilliseconds(animationDuration),
                EasingFunction = easingFunction
            };

            // An element implementing IOnFadeChanged is given the animated opacity each time the
            // clock's current time changes.
            var elementFadeChanged = element as IOnFadeChanged;
            if(elementFadeChanged != null)
            {
                fadeInAnimation.CurrentTimeInvalidated += (s, e) =>
                {
                    if (s is AnimationClock c)
                    {
                        var opacity = fadeInAnimation.GetCurrentValue(0, MaxOpacity, c);
                        elementFadeChanged.OnOpacityChanged((double)opacity);
                    }
                };
            }


            // Keeps OnCompleted and the dictionary cleanup to a single run even if Completed is
            // raised again.
            var isFired = false;
            fadeInAnimation.Completed += (s, e) =>
            {
                if (isFired)
                    return;

                isFired = true;
                OnCompleted?.Invoke();
                elements.Remove(element);
                fadingIn.Remove(element);
            };

            Storyboard.SetTarget(fadeInAnimation, element);
            Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(UIElement.OpacityProperty));
            // Set before Begin so a Collapsed or Hidden element takes part in layout and shows the
            // fade from its first frame.
            element.Visibility = Visibility.Visible;

            var storyboard = new Storyboard();
            storyboard.Children.Add(fadeInAnimation);
            storyboard.Begin();

            // Recorded after Begin; this pair of entries is what IsFadingIn, IsFadingOut and the
            // next fade see.
            elements[element] = storyboard;
            fadingIn[element] = true;
            return storyboard;
        }

        /// <summary>
        /// Animates Opacity from MaxOpacity to 0, then applies finish. The default is
        /// Collapsed; Hidden keeps the element's layout space.
        /// </summary>
        public static Storyboard FadeOut(this FrameworkElement element, int animationDurationMs = 200, float MaxOpacity = 1f, Visibility finish = Visibility.Collapsed, Action? onComplete = null, IEasingFunction? easingFunction = null)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Storyboard sb = null;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    sb = element.FadeOut(animationDurationMs, MaxOpacity, finish, onComplete, easingFunction);
                });
                return sb;
            }

            if (elements.TryGetValue(element, out var storyboard1) && storyboard1 is not null)
            {
                storyboard1.SkipToFill();
                storyboard1.Stop();
                storyboard1.SkipToFill();
                storyboard1.Stop();
            }

            // Starts from MaxOpacity rather than the current opacity, so a fade-out called during
            // a fade-in first jumps up to MaxOpacity.
            var fadeOutAnimation = new DoubleAnimation
            {
                From = MaxOpacity,
                To = 0,
                Duration = TimeSpan.FromMilliseconds(animationDurationMs),
                EasingFunction = easingFunction
            };

            var elementFadeChanged = element as IOnFadeChanged;
            if (elementFadeChanged is not null)
            {
                fadeOutAnimation.CurrentTimeInvalidated += (s, e) =>
                {
                    if (s is AnimationClock c)
                    {
                        var opacity = fadeOutAnimation.GetCurrentValue(MaxOpacity, 0, c);
                        elementFadeChanged.OnOpacityChanged((double)opacity);
                    }
                };
            }

            var isFired = false;
            fadeOutAnimation.Completed += (s, e) =>
            {
                // A fade started since then owns the element: a skipped fade-out also completes,
                // and must not hide it.
                if (elements.TryGetValue(element, out var tracked) && !tracked.Children.Contains(fadeOutAnimation))
                    return;
                // Runs even on a repeated completion, so the element always ends in finish.
                element.Visibility = finish;
                if (isFired)
                    return;

                isFired = true;
                onComplete?.Invoke();
                elements.Remove(element);
                fadingIn.Remove(element);
            };

            Storyboard.SetTarget(fadeOutAnimation, element);
            Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(UIElement.OpacityProperty));
            // Made Visible for the run even when the element was Hidden or Collapsed, so fading
            // out a hidden element shows it at MaxOpacity first; finish is applied only on
            // completion.
            element.Visibility = Visibility.Visible;

            var storyboard = new Storyboard();
            storyboard.Children.Add(fadeOutAnimation);
            // onComplete runs once, from the animation's Completed above (calling it here too ran it twice).
            storyboard.Begin();

            elements[element] = storyboard;
            fadingIn[element] = false;
            return storyboard;
        }
    }
}
