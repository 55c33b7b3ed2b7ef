using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ELRIBEX.Components.Services;
using Wpf.Ui.Designer;
using TextBlock = Wpf.Ui.Controls.TextBlock;

namespace ELRIBEX.Components.Bindings;

/// <summary>
/// Enables variable auto-updating of date texts (e.g. "3 Days Ago") using a time tick mechanism.
/// </summary>
public static class TimeAwareBinding
{
    public static readonly DependencyProperty SourceDateProperty =
        DependencyProperty.RegisterAttached("SourceDate", typeof(DateTime?), typeof(TimeAwareBinding), new PropertyMetadata(null, OnSourceDateChanged));
    public static void SetSourceDate(DependencyObject obj, DateTime? value) => obj.SetValue(SourceDateProperty, value);
    public static DateTime? GetSourceDate(DependencyObject obj) => (DateTime?)obj.GetValue(SourceDateProperty);
    
    /// <summary>
    /// A new date re-subscribes so the tick service recomputes the next update time from the new
    /// date.
    /// </summary>
    private static void OnSourceDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe)
            return;
        
        // In design mode no subscriptions are made, and the text stays as first bound.
        if (DesignerHelper.IsInDesignMode)
            return;

        // Only update subscription if enabled and visible
        if (GetEnabled(fe) && fe.IsVisible)
        {
            var subscriber = fe.GetValue(SubscriberProperty) as Subscriber;
            if (subscriber != null)
            {
                // Resync time immediately if date changes
                TimeTickService.Unsubscribe(subscriber);
                TimeTickService.Subscribe(subscriber);
            }
        }
    }

    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(TimeAwareBinding), new PropertyMetadata(false, OnEnabledChanged));

    public static void SetEnabled(DependencyObject obj, bool value) => obj.SetValue(EnabledProperty, value);
    public static bool GetEnabled(DependencyObject obj) => (bool)obj.GetValue(EnabledProperty);

    private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe)
            return;

        if (DesignerHelper.IsInDesignMode)
            return;

        // Each enable adds new IsVisibleChanged and Unloaded handlers, and these are never
        // removed.
        if ((bool)e.NewValue)
        {
            var sub = new Subscriber(fe);
            fe.SetValue(SubscriberProperty, sub);

            // Listen for visibility changes to pause/resume updates automatically
            fe.IsVisibleChanged += (_, _) =>
            {
                UpdateSubscription(fe);
            };
            
            // The subscription is dropped on unload. It is restored only when visibility changes
            // again.
            fe.Unloaded += (_, _) => TimeTickService.Unsubscribe(sub);
            
            UpdateSubscription(fe);
        }
        else
        {
            if (fe.GetValue(SubscriberProperty) is Subscriber sub)
            {
                TimeTickService.Unsubscribe(sub);
            }
        }
    }
    
    private static readonly DependencyProperty SubscriberProperty =
        DependencyProperty.RegisterAttached("_subscriber", typeof(Subscriber), typeof(TimeAwareBinding));

    private static void UpdateSubscription(FrameworkElement fe)
    {
        if (fe.GetValue(SubscriberProperty) is not Subscriber sub)
            return;
            
        // Hidden elements are unsubscribed, so they get no ticks until they become visible.
        if (fe.IsVisible)
            TimeTickService.Subscribe(sub);
        else
            TimeTickService.Unsubscribe(sub);
    }

    private sealed class Subscriber(FrameworkElement element) : ITimeAwareSubscriber
    {
        /// <summary>
        /// Returning DateTime.MaxValue means no update is ever scheduled.
        /// </summary>
        public DateTime GetNextUpdateTime(DateTime now)
        {
            var srcObj = GetSourceDate(element);
            // Default/Invalid dates should not trigger updates
            if (srcObj is not { } src || src == DateTime.MinValue || src == DateTime.MaxValue)
                return DateTime.MaxValue;
            
            return RelativeTimeMath.GetNextUpdate(src, now);
        }

        public void Update()
        {
            // Always update the "Text" binding targetting the element type (TextBlock/Text)
            // This forces the binding to re-read and re-convert the source 'RelativeDate'.
            var prop = element is TextBlock ? TextBlock.TextProperty : TextBlock.TextProperty; 
            // Re-reading the binding makes the converter run again against the current time.
            var be = BindingOperations.GetBindingExpression(element, prop);
            be?.UpdateTarget();
        }
    }
}

/// <summary>
/// Calculates the "intelligent" next update time for relative dates.
/// Logic: Seconds -> 1s. Minutes -> 1min. Hours -> 1hr. Days -> 1day. Then weeks, months and years.
/// </summary>
public static class RelativeTimeMath
{
    /// <summary>
    /// Returns the moment the relative text next changes. Future dates and MinValue/MaxValue return
    /// DateTime.MaxValue.
    /// </summary>
    public static DateTime GetNextUpdate(DateTime dateTime, DateTime now, bool includeSeconds = true)
    {
        if (dateTime == DateTime.MinValue || dateTime == DateTime.MaxValue)
            return DateTime.MaxValue;
            
        var diff = now - dateTime;
        
        if (diff < TimeSpan.Zero) return DateTime.MaxValue;

        // < 10s: Update at 10s
        if (includeSeconds && diff.TotalSeconds < 10)
            return dateTime.AddSeconds(10);

        // < 1m: Update at next second
        if (includeSeconds && diff.TotalSeconds < 60)
            return dateTime.AddSeconds(Math.Floor(diff.TotalSeconds) + 1);
        
        // < 1m without seconds: Update at 1m
        if (diff.TotalMinutes < 1)
            return dateTime.AddMinutes(1);

        // < 1h: Update by the minute
        if (diff.TotalMinutes < 60)
        {
            // Example: a diff of 5m20s gives dateTime + 6m, which is now + 40s.
            return dateTime.AddMinutes(diff.Minutes + 1);
        }

        // < 1d: Update by the hour
        if (diff.TotalHours < 24)
        {
            return dateTime.AddHours(diff.Hours + 1);
        }

        // < 1w: Update at next day
        if (diff.TotalDays < 7)
        {
            // Steps from the source time. Example: a 2.5-day diff gives the source time + 3
            // days.
            return dateTime.AddDays(diff.Days + 1);
        }

        if (diff.TotalDays < 30)
        {
            // Whole weeks from the source time. Example: a 10-day diff gives the source time + 14
            // days.
            return dateTime.AddDays((((int) (diff.TotalDays / 7)) + 1) * 7);
        }

        if (diff.TotalDays < 365)
        {
            // Months are counted as 30 days, and the years below as 365 days.
            return dateTime.AddDays((((int) (diff.TotalDays / 30)) + 1) * 30);
        }
        
        {
            return dateTime.AddDays((((int) (diff.TotalDays / 365)) + 1) * 365);
        }
    }
}
