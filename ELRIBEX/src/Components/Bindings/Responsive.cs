/*
 * Sets element properties from the window's current height or width, all driven by one attached
 * string. OnValueChanged parses the string into one rule set per property. It subscribes closures
 * to the LayoutStateService size events, and each event runs every rule set for that axis. Loaded
 * and Unloaded attach and detach those subscriptions, and the weak table keeps the delegates so
 * that a later Value can remove them first.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ELRIBEX.Components.Bindings;

public static class Responsive
{
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.RegisterAttached(
            "Value",
            typeof(string),
            typeof(Responsive),
            new PropertyMetadata(null, OnValueChanged));

    /// <summary>
    /// Keeps the handlers from the last parse of each element so a new Value can detach them.
    /// Entries are held weakly, so they do not keep the element alive after it is no longer used.
    /// </summary>
    private static readonly ConditionalWeakTable<FrameworkElement, StrongBox<(Action<double> h, Action<double> w, RoutedEventHandler r, RoutedEventHandler u)>> _handlers = new();

    public static void SetValue(DependencyObject element, string value) =>
        element.SetValue(ValueProperty, value);

    public static string GetValue(DependencyObject element) =>
        (string)element.GetValue(ValueProperty);

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
            return;

        // Old subscriptions are removed first, so replacing or clearing Value leaves no earlier
        // rules reacting to size changes.
        if (_handlers.TryGetValue(element, out var box))
        {
            var existing = box.Value;
            LayoutStateService.HeightChanged -= existing.h;
            LayoutStateService.WidthChanged -= existing.w;
            element.Loaded -= existing.r;
            element.Unloaded -= existing.u;
            _handlers.Remove(element);
        }
    
        // A null or blank Value stops here, after the cleanup, with nothing attached.
        if (e.NewValue is not string raw || string.IsNullOrWhiteSpace(raw))
            return;
            
        var ruleSets = raw
            .Split('|', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => ParseRuleSet(x.Trim(), element))
            .Where(x => x != null)
            .ToList();
        
        if (ruleSets.Count == 0)
            return;

        void Apply(Axis axis, double value)
        {
            foreach (var set in ruleSets)
                set.Apply(axis, value);
        }
        void HeightChanged(double height) => Apply(Axis.Height, height);
        void WidthChanged(double width) => Apply(Axis.Width, width);
        // Removing before adding keeps one subscription per handler, even when Loaded fires
        // several times or follows the direct subscription below. The current size is then applied
        // again.
        void Loaded(object _, RoutedEventArgs __)
        {
            LayoutStateService.HeightChanged -= HeightChanged;
            LayoutStateService.WidthChanged -= WidthChanged;
            LayoutStateService.HeightChanged += HeightChanged;
            LayoutStateService.WidthChanged += WidthChanged;
            HeightChanged(LayoutStateService.WindowHeight);
            WidthChanged(LayoutStateService.WindowWidth);
        }
        // Only the service subscriptions are dropped. The Loaded handler stays, so a reloaded
        // element subscribes again.
        void Unloaded(object _, RoutedEventArgs __)
        {
            LayoutStateService.HeightChanged -= HeightChanged;
            LayoutStateService.WidthChanged -= WidthChanged;
        }
        
        _handlers.AddOrUpdate(element, new((HeightChanged, WidthChanged, Loaded, Unloaded)));
        LayoutStateService.HeightChanged += HeightChanged;
        LayoutStateService.WidthChanged += WidthChanged;
        element.Loaded += Loaded;
        element.Unloaded += Unloaded;
        
        // Applies the rules at once from the current window size instead of waiting for the first
        // change.
        HeightChanged(LayoutStateService.WindowHeight);
        WidthChanged(LayoutStateService.WindowWidth);
    }

    private static RuleSet? ParseRuleSet(string input, FrameworkElement element)
    {
        var parts = input.Split('=', 2);
        if (parts.Length != 2) return null;

        var propName = parts[0].Trim();
        var rulesRaw = parts[1];
        // The property is looked up by reflection among the public instance properties of the
        // element's runtime type, and it is later set as a CLR property. An unknown or read-only
        // name drops the whole rule set.
        var prop = element.GetType().GetProperty(propName, BindingFlags.Instance | BindingFlags.Public);
        if (prop == null || !prop.CanWrite) return null;
        var converter = TypeDescriptor.GetConverter(prop.PropertyType);
        if (!converter.CanConvertFrom(typeof(string))) return null;
        var rules = new List<Rule>();
        foreach (var rule in rulesRaw.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            var r = rule.Trim();
            Axis axis = Axis.Height;
            // A rule that lacks the 'w@' or '@' prefix, lacks a colon, or has an unreadable
            // breakpoint is skipped silently.
            if (r.StartsWith("w@", StringComparison.OrdinalIgnoreCase))
            {
                axis = Axis.Width;
                r = r[2..];
            }
            else if (r.StartsWith("@"))
            {
                r = r[1..];
            }
            else continue;
            // Splits at the first colon only, so the value part may itself contain colons.
            var colonIndex = r.IndexOf(':');
            if (colonIndex < 0) continue;
            var breakpointRaw = r[..colonIndex];
            var valueRaw = r[(colonIndex + 1)..];
            if (!double.TryParse(breakpointRaw, NumberStyles.Any, CultureInfo.InvariantCulture, out var breakpoint))
                continue;
            var value = converter.ConvertFromString(null, CultureInfo.InvariantCulture, valueRaw);
            if (value == null) continue;
            rules.Add(new Rule(axis, breakpoint, value));
        }

        return rules.Count == 0 ? null : new RuleSet(prop, element, rules);
    }

    private sealed class RuleSet
    {
        public PropertyInfo Property { get; }
        public FrameworkElement Target { get; }
        public List<Rule> Rules { get; }
        public RuleSet(PropertyInfo property, FrameworkElement target, List<Rule> rules)
        {
            Property = property;
            Target = target;
            Rules = rules;
        }

        public void Apply(Axis axis, double value)
        {
            var match =
                Rules
                    .Where(r => r.Axis == axis && value >= r.Breakpoint)
                    .OrderByDescending(r => r.Breakpoint)
                    .FirstOrDefault();
            if (match != null)
                Property.SetValue(Target, match.Value);
        }
    }

    private sealed record Rule(Axis Axis, double Breakpoint, object Value);
    private enum Axis { Height, Width }
}
