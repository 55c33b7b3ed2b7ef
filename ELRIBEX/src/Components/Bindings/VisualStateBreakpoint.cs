/*
 * Switches an element between named visual states according to the window width. Setting
 * Breakpoints subscribes a handler to LayoutStateService.WidthChanged. The handler picks the first
 * range that contains the width and moves the element to that range's state. UseDefaultBreakpoints
 * fills in the three stock ranges only when no breakpoints are set. The delegates are stored on
 * the element in private attached properties, so a later Breakpoints value can detach them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ELRIBEX.Components.Bindings;

/// <summary>
/// Covers widths from MinWidth inclusive up to MaxWidth exclusive, which is how ApplyState tests
/// them.
/// </summary>
public class VisualStateBreakpoint
{
    public double MinWidth { get; set; } = 0;
    public double MaxWidth { get; set; } = double.PositiveInfinity;
    public string State { get; set; } = string.Empty;
}

public static class LayoutBreakpointDefaults
{
    /// <summary>
    /// The ranges meet at their boundaries, and each boundary belongs to the higher state: 639 is
    /// Narrow, 640 is Medium and 1024 is Wide. Every element that gets the defaults shares this
    /// same list instance.
    /// </summary>
    public static IReadOnlyList<VisualStateBreakpoint> DefaultBreakpoints { get; } =
        new List<VisualStateBreakpoint>
        {
            new()
            {
                State = "Narrow",
                MaxWidth = 640
            },
            new()
            {
                State = "Medium",
                MinWidth = 640,
                MaxWidth = 1024
            },
            new()
            {
                State = "Wide",
                MinWidth = 1024
            }
        };
}

public static class VisualStateBreakpointBehavior
{
    public static readonly DependencyProperty UseDefaultBreakpointsProperty =
        DependencyProperty.RegisterAttached(
            "UseDefaultBreakpoints",
            typeof(bool),
            typeof(VisualStateBreakpointBehavior),
            new PropertyMetadata(false, OnUseDefaultBreakpointsChanged));
    
    public static void SetUseDefaultBreakpoints(DependencyObject obj, bool value)
        => obj.SetValue(UseDefaultBreakpointsProperty, value);

    public static bool GetUseDefaultBreakpoints(DependencyObject obj)
        => (bool)obj.GetValue(UseDefaultBreakpointsProperty);

    private static void OnUseDefaultBreakpointsChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement)
            return;

        // Setting the flag to false changes nothing, and breakpoints already in place are kept.
        if ((bool)e.NewValue)
        {
            // Setze Defaults NUR wenn noch keine Breakpoints existieren
            if (GetBreakpoints((FrameworkElement)d) == null)
            {
                SetBreakpoints((FrameworkElement)d, LayoutBreakpointDefaults.DefaultBreakpoints);
            }
        }
    }

    public static readonly DependencyProperty BreakpointsProperty =
        DependencyProperty.RegisterAttached(
            "Breakpoints",
            typeof(IEnumerable<VisualStateBreakpoint>),
            typeof(VisualStateBreakpointBehavior),
            new PropertyMetadata(null, OnBreakpointsChanged));

    /// <summary>
    /// Holds the element's current width delegate so that the next Breakpoints change can
    /// unsubscribe it.
    /// </summary>
    private static readonly DependencyProperty WidthChangedHandlerProperty =
    DependencyProperty.RegisterAttached(
        "WidthChangedHandler",
        typeof(Action<double>),
        typeof(VisualStateBreakpointBehavior));

    private static readonly DependencyProperty BreakpointLoadedHandlerProperty =
    DependencyProperty.RegisterAttached(
        "BreakpointLoadedHandler",
        typeof(RoutedEventHandler),
        typeof(VisualStateBreakpointBehavior));

    private static readonly DependencyProperty BreakpointUnloadedHandlerProperty =
        DependencyProperty.RegisterAttached(
            "BreakpointUnloadedHandler",
            typeof(RoutedEventHandler),
            typeof(VisualStateBreakpointBehavior));
    
    public static void SetBreakpoints(DependencyObject obj, IEnumerable<VisualStateBreakpoint> value)
        => obj.SetValue(BreakpointsProperty, value);

    public static IEnumerable<VisualStateBreakpoint>? GetBreakpoints(DependencyObject obj)
        => (IEnumerable<VisualStateBreakpoint>?)obj.GetValue(BreakpointsProperty);

    private static void OnBreakpointsChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
            return;

        if (element.GetValue(WidthChangedHandlerProperty) is Action<double> previousHandler)
            LayoutStateService.WidthChanged -= previousHandler;

        if (element.GetValue(BreakpointLoadedHandlerProperty) is RoutedEventHandler previousLoaded)
            element.Loaded -= previousLoaded;

        if (element.GetValue(BreakpointUnloadedHandlerProperty) is RoutedEventHandler previousUnloaded)
            element.Unloaded -= previousUnloaded;

        // The handler ignores the width it receives, because ApplyState reads
        // LayoutStateService.WindowWidth itself.
        Action<double> handler = _ => ApplyState(element);

        element.SetValue(WidthChangedHandlerProperty, handler);
        
        // Removing before adding keeps one subscription across repeated loads, and the state is
        // then reapplied.
        RoutedEventHandler loadedHandler = (_, _) =>
        {
            LayoutStateService.WidthChanged -= handler;
            LayoutStateService.WidthChanged += handler;
            ApplyState(element);
        };
        
        element.SetValue(BreakpointLoadedHandlerProperty, loadedHandler);
        
        RoutedEventHandler unloadedHandler = (_, _) =>
        {
            LayoutStateService.WidthChanged -= handler;
        };
        
        element.SetValue(BreakpointUnloadedHandlerProperty, unloadedHandler);
        
        // No state is applied here, so an element that is already loaded takes its new state at
        // the next width change.
        LayoutStateService.WidthChanged += handler;
        element.Loaded += loadedHandler;
        element.Unloaded += unloadedHandler;
    }

    private static void ApplyState(FrameworkElement element)
    {
        // A null Breakpoints value leaves the handlers attached but makes every call return here.
        if (GetBreakpoints(element) is not { } breakpoints)
            return;

        double width = LayoutStateService.WindowWidth;

        // The first range that contains the width wins, so overlapping ranges resolve by list
        // order. With the defaults, a width of 800 gives Medium, and a width in no range leaves
        // the current state.
        var match = breakpoints.FirstOrDefault(b =>
            width >= b.MinWidth && width < b.MaxWidth);

        if (match == null)
            return;

        // The states are looked up on the element itself, with transitions enabled, and the
        // returned bool is ignored.
        VisualStateManager.GoToElementState(element, match.State, true);
    }
}
