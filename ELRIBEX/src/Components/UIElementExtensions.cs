/*
 * Extension methods that detach a WPF element from the container holding it and attach it to
 * another, covering items controls, panels, decorators, content presenters and content controls.
 * RemoveFromParent reports the container and, for list-like containers, the position the element
 * held. Those two values can be passed to AddToParent to put the element back where it was.
 * AddToParent swallows every failure, so a bad target leaves the element unattached instead of
 * throwing.
 */
using ELRIBEX.Components.MusicBoxInterface;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELRIBEX.Components;

public static class UIElementExtensions
{
    /// <summary>
    /// Does nothing for null arguments, during application shutdown, or when the child still has a
    /// visual parent. A null index appends; an out-of-range index makes the insert throw, and the
    /// child stays unattached.
    /// </summary>
    public static void AddToParent(this UIElement child, DependencyObject parent, int? index = null)
    {
        try
        {
            if (parent == null || child == null)
                return;
            if (Application.Current == null || Application.Current.Dispatcher.HasShutdownStarted)
                return;
            if (VisualTreeHelper.GetParent(child) != null)
                return; // Already mounted

            switch (parent)
            {
                // Adding to Items throws InvalidOperationException when the control is bound
                // through ItemsSource; that is swallowed and nothing is added.
                case ItemsControl items:
                    {
                        try
                        {
                            if (index == null)
                            {
                                items.Items.Add(child);
                            }
                            else
                            {
                                items.Items.Insert(index.Value, child);
                            }
                        }
                        catch (System.InvalidOperationException)
                        {
                        }
                        catch
                        {
                        }
                        break;
                    }

                case Panel panel:
                    try
                    {
                        if (index == null)
                        {
                            panel.Children.Add(child);
                        }
                        else
                        {
                            panel.Children.Insert(index.Value, child);
                        }
                    }
                    catch (System.InvalidOperationException)
                    {
                    }
                    catch
                    {
                    }
                    break;

                // For single-child hosts the index is ignored and any current child or content is
                // replaced.
                case Decorator decorator:
                    try
                    {
                        decorator.Child = child;
                    }
                    catch
                    {
                    }
                    break;

                case ContentPresenter presenter:
                    try
                    {
                        presenter.Content = child;
                    }
                    catch
                    {
                    }
                    break;

                case ContentControl control:
                    try
                    {
                        control.Content = child;
                    }
                    catch
                    {
                    }
                    break;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Only implementations that are UIElements can be detached; otherwise false comes back with
    /// both outputs null.
    /// </summary>
    public static bool RemoveFromParent(this IMusicBox child, out DependencyObject? parent, out int? index)
    {
        parent = null;
        index = null;

        if (child == null)
            return false;

        if (child is not UIElement element)
            return false;

        return element.RemoveFromParent(out parent, out index);
    }

    public static bool RemoveFromParent(this UIElement child, out DependencyObject? parent, out int? index)
    {
        // The visual parent is tried first and the logical parent only when there is none; index
        // stays null for single-child containers.
        parent = child.GetParent(true) ?? child.GetParent(false);
        index = null;

        if (parent == null)
            return false;

        switch (parent)
        {
            case ItemsControl items:
                if (items.Items.Contains(child))
                {
                    index = items.Items.IndexOf(child);
                    items.Items.Remove(child);
                    return true;
                }
                break;

            // Must come before the plain Panel case. An items-host panel's children are generated
            // by its ItemsControl, so the element is removed from the owner's Items instead, and
            // only when the owner has no ItemsSource. Parent is reported as the owner so
            // AddToParent reinserts into Items at the same index.
            case Panel hostPanel when hostPanel.IsItemsHost:
                if (ItemsControl.GetItemsOwner(hostPanel) is ItemsControl itemsOwner && itemsOwner.ItemsSource == null && itemsOwner.Items.Contains(child))
                {
                    index = itemsOwner.Items.IndexOf(child);
                    itemsOwner.Items.Remove(child);
                    parent = itemsOwner;
                    return true;
                }
                break;

            case Panel panel:
                if (panel.Children.Contains(child))
                {
                    index = panel.Children.IndexOf(child);
                    panel.Children.Remove(child);
                    return true;
                }
                break;

            case Decorator decorator:
                if (decorator.Child == child)
                {
                    decorator.Child = null;
                    return true;
                }
                break;

            // When the presenter sits in a ContentControl's template and shows that control's
            // content, the control's Content is cleared and the control is reported as parent;
            // otherwise the presenter's own Content is checked.
            case ContentPresenter presenter:
                if (presenter.TemplatedParent is ContentControl contentOwner && contentOwner.Content == child)
                {
                    contentOwner.Content = null;
                    parent = contentOwner;
                    return true;
                }
                if (presenter.Content == child)
                {
                    presenter.Content = null;
                    return true;
                }
                break;

            case ContentControl control:
                if (control.Content == child)
                {
                    control.Content = null;
                    return true;
                }
                break;
        }

        // Also false when the parent is of another kind or no longer holds the child.
        return false;
    }


    /// <summary>
    /// In visual mode only Visual and Visual3D objects are looked up, so others such as a Run get
    /// null; logical mode always defers to LogicalTreeHelper.
    /// </summary>
    public static DependencyObject? GetParent(this DependencyObject depObj, bool isVisualTree)
    {
        if (depObj is null)
            return null;

        if (isVisualTree)
        {
            if (depObj is Visual || depObj is System.Windows.Media.Media3D.Visual3D)
            {
                return VisualTreeHelper.GetParent(depObj);
            }
        }
        else
            return LogicalTreeHelper.GetParent(depObj);

        return null;
    }
}
