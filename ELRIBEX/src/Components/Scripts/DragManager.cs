/*
 * Routes file drag-and-drop on WPF elements to callbacks in two modes, each with its own registry.
 * AttachDragWithPreviewEvents listens to PreviewDragEnter, DragLeave and PreviewDrop and counts
 * nested enters per element. AttachDrag listens to DragEnter, DragLeave and Drop and defers to the
 * registered config with the highest DropPriority. In both modes, enter keeps only existing files
 * with allowed extensions in the shared selectedFiles and may show an overlay recorded in
 * currentOverlays. Leave closes that overlay, and drop passes the stored paths to OnFilesDropped.
 */
using GarmeTo;
using ELRIBEX.New;
using ELRIBEX.Views.Overlay;
using ELRIBEX.Views.Pages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ELRIBEX.Components.Scripts
{
    public static class DragManager
    {
        /// <summary>
        /// Checked by the enter and leave handlers of both modes, but not by the drop handlers.
        /// </summary>
        public static bool EnableDrag { get; set; } = true;
        /// <summary>
        /// Elements registered by AttachDrag, with their configs. GetHighestPriorityPair scans all
        /// of them, so a drag on one element can resolve to another element's config.
        /// </summary>
        static Dictionary<UIElement, DragManagerConfig> dragElements = new();
        /// <summary>
        /// Overlay shown for the current drag, keyed by the element whose leave or drop closes it.
        /// That is the sender in preview mode and the priority winner in AttachDrag mode.
        /// </summary>
        static Dictionary<UIElement, IOverlay> currentOverlays = new();
        /// <summary>
        /// When set, it replaces each preview-mode element's own config in enter and drop. The
        /// AttachDrag handlers do not read it.
        /// </summary>
        public static DragManagerConfig OverrideConfig { get; private set; } = null;
        /// <summary>
        /// A single DragOverlay instance shared by both default configs and Grid_DragEnter, created
        /// the first time one of them needs it.
        /// </summary>
        static DragOverlay dragOverlay;
        /// <summary>
        /// Files accepted by the latest enter, shared by every element and both modes. It is reset
        /// to null at the start of enter and after each leave or drop.
        /// </summary>
        static FileInfo[] selectedFiles = null;
        static UIElement currentDragElement = null;

        public static void SetOverrideConfig(DragManagerConfig config)
        {
            OverrideConfig = config;
        }

        /// <summary>
        /// Elements attached with AttachDragWithPreviewEvents, mapped to the config used when
        /// OverrideConfig is null.
        /// </summary>
        static Dictionary<UIElement, DragManagerConfig> previewDragElements = new();

        /// <summary>
        /// Per-element nesting count. Routed enter and leave events reach the registered element
        /// each time the pointer crosses one of its descendants, so leave only schedules a close
        /// once the count falls back to zero.
        /// </summary>
        static Dictionary<UIElement, int> previewEnterCounts = new();

        /// <summary>
        /// Deferred close scheduled by Preview_DragLeave, which a later enter, a drop or detaching
        /// aborts. After an enter an entry may hold null, which the ?. calls allow for.
        /// </summary>
        static Dictionary<UIElement, System.Windows.Threading.DispatcherOperation> pendingLeaveOps = new();

        public static void AttachDragWithPreviewEvents(UIElement element, DragManagerConfig config = null)
        {
            // Registering again would subscribe the handlers a second time, so a repeat call is
            // ignored and the first config stays.
            if (element == null || previewDragElements.ContainsKey(element))
                return;

            if (config == null)
                config = BuildDefaultConfig();

            previewDragElements[element] = config;
            element.AllowDrop = true;
            element.PreviewDragEnter += Preview_DragEnter;
            element.DragLeave += Preview_DragLeave;
            element.PreviewDrop += Preview_Drop;
        }

        public static void DeattachDragWithPreviewEvents(UIElement element)
        {
            if (element == null || !previewDragElements.ContainsKey(element))
                return;

            // Detaching mid-drag closes this element's overlay. It also drops the count and aborts
            // any pending deferred close before unsubscribing.
            if (currentOverlays.TryGetValue(element, out var overlay) && overlay != null)
            {
                try
                {
                    overlay.RequestClose();
                }
                catch { }
                currentOverlays.Remove(element);
            }

            previewDragElements.Remove(element);
            previewEnterCounts.Remove(element);

            if (pendingLeaveOps.TryGetValue(element, out var op))
            {
                op?.Abort();
                pendingLeaveOps.Remove(element);
            }

            element.PreviewDragEnter -= Preview_DragEnter;
            element.DragLeave -= Preview_DragLeave;
            element.PreviewDrop -= Preview_Drop;
        }

        static void Preview_DragEnter(object sender, DragEventArgs e)
        {
            if (!DragManager.EnableDrag)
            {
                return;
            }

            if (!(sender is UIElement root))
                return;

            if (!previewDragElements.TryGetValue(root, out var defaultConfig))
                return;

            // OverrideConfig, when set, wins over the element's own config for this enter.
            var config = OverrideConfig ?? defaultConfig;

            // increment nesting count for this root
            previewEnterCounts.TryGetValue(root, out var currentCount);
            // A missing key gives 0 from TryGetValue, so the first enter sets 1. Entering a child
            // element then raises the count to 2.
            previewEnterCounts[root] = currentCount + 1;

            // cancel pending leave for this root
            if (pendingLeaveOps.TryGetValue(root, out var pendingOp))
            {
                // An enter that arrives before the deferred close runs cancels it, so moving
                // between descendants does not close and reopen the overlay. The entry is set to
                // null rather than removed.
                pendingOp?.Abort();
                pendingLeaveOps[root] = null;
            }

            // don't overwrite if already showing
            if (currentOverlays.TryGetValue(root, out var existing) && existing != null)
                return;

            // reset state for this drag
            selectedFiles = null;

            // Only file drops are handled. Any other data leaves selectedFiles null, so the
            // following drop calls nothing.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var rawFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (rawFiles == null || rawFiles.Length == 0)
                    return;

                // Paths that do not exist as files are discarded, and this includes folders,
                // because FileInfo.Exists is false for a directory.
                var infos = rawFiles.Select(x => new FileInfo(x)).Where(f => f.Exists).ToArray();
                if (infos.Length == 0)
                    return;

                // The comparison uses a leading dot because FileInfo.Extension includes it, and it
                // ignores case. For example, "mp3" becomes ".mp3", which matches song.MP3.
                var allowed = config.AllowedExtensions ?? ListenerNew.supportedExtensions.Select(x => "." + x).ToArray();
                var valid = infos.Where(f => allowed.Any(ext => string.Equals(ext, f.Extension, StringComparison.OrdinalIgnoreCase))).ToArray();
                if (valid.Length == 0)
                    return;

                selectedFiles = valid;

                // If there is no ShowOverlayFunc, no window, or the function returns null, the
                // files are still stored for drop and the event stays unhandled.
                if (config.ShowOverlayFunc != null)
                {
                    var window = Window.GetWindow(root);
                    if (window != null)
                    {
                        var overlay = config.ShowOverlayFunc(window);
                        if (overlay != null)
                        {
                            currentOverlays[root] = overlay;
                            if (overlay is DragOverlay dragOv)
                            {
                                // For example, three valid files with SupportMultipleFiles show "3
                                // files". One file, or multiple-file support turned off, shows the
                                // first file's name.
                                dragOv.DragDropFileName.Text = config.SupportMultipleFiles && valid.Length > 1 ? $"{valid.Length} files" : valid[0].Name;
                            }

                            e.Handled = true;
                        }
                    }
                }
            }
        }

        static void Preview_DragLeave(object sender, DragEventArgs e)
        {
            if (!DragManager.EnableDrag)
            {
                return;
            }

            if (!(sender is UIElement element))
                return;

            if (!previewDragElements.ContainsKey(element))
                return;

            // decrement nesting count
            previewEnterCounts.TryGetValue(element, out var count);
            // Clamped at zero so an extra leave cannot make the count negative. After two nested
            // enters, the first leave leaves 1 and returns here.
            var newCount = Math.Max(0, count - 1);
            previewEnterCounts[element] = newCount;
            if (newCount > 0)
                return;

            // schedule a debounced check: only remove overlay if count remains 0 after leaves processed
            var dispatcher = (element as FrameworkElement)?.Dispatcher ?? System.Windows.Application.Current?.Dispatcher;
            // Without an element or application dispatcher nothing is scheduled, and the overlay
            // stays open.
            if (dispatcher == null)
                return;

            // Deferred so that an enter processed before it can abort it. The action re-reads the
            // count in case it was not aborted.
            var op = dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (!previewEnterCounts.TryGetValue(element, out var c))
                    c = 0;
                if (c > 0)
                    return; // re-entered

                if (currentOverlays.TryGetValue(element, out var overlay) && overlay != null)
                {
                    try { overlay.RequestClose(); } catch { }
                    currentOverlays.Remove(element);
                }

                selectedFiles = null;
                currentDragElement = null;
                previewEnterCounts.Remove(element);
                pendingLeaveOps.Remove(element);
            }));

            // Stored so that the next enter, a drop or detaching can abort it.
            pendingLeaveOps[element] = op;
        }

        static void Preview_Drop(object sender, DragEventArgs e)
        {
            if (!(sender is UIElement element))
                return;

            if (!previewDragElements.TryGetValue(element, out var defaultConfig))
                return;

            var config = OverrideConfig ?? defaultConfig;

            // Uses the files stored by enter, not e.Data. If enter rejected every path,
            // selectedFiles is null and no callback runs. The overlay is closed here only when
            // CloseOverlayOnDrop is set.
            if (selectedFiles != null && selectedFiles.Length > 0 && config.OnFilesDropped != null)
            {
                var files = selectedFiles.Select(f => f.FullName).ToArray();
                config.OnFilesDropped(files);

                if (config.CloseOverlayOnDrop && currentOverlays.TryGetValue(element, out var overlay) && overlay != null)
                {
                    try { overlay.RequestClose(); } catch { }
                    currentOverlays.Remove(element);
                }
            }

            selectedFiles = null;
            currentDragElement = null;

            // clear nesting count for this root and race protection
            previewEnterCounts.Remove(element);
            // Clearing the count and aborting any pending close makes the next drag's first enter
            // start again from 1.
            if (pendingLeaveOps.TryGetValue(element, out var op))
            {
                op?.Abort();
                pendingLeaveOps.Remove(element);
            }
        }

        /// <summary>
        /// Default config for preview mode. With two paths and a main window present,
        /// OnFilesDropped opens BatchFileIdentificationPage with both paths. With two paths and no
        /// main window instance, only the first path goes to ListenerNew.ListenFile. An empty array
        /// does nothing.
        /// </summary>
        static DragManagerConfig BuildDefaultConfig()
        {
            return new DragManagerConfig
            {
                OnFilesDropped = files =>
                {
                    if (files.Length > 1 && MainWindowNew.Instance != null)
                    {
                        MainWindowNew.Instance.Navigate.Page(new BatchFileIdentificationPage(files));
                    }
                    else
                    {
                        if (files.Length > 0)
                            ListenerNew.ListenFile(files[0]);
                    }
                },
                ShowOverlayFunc = window =>
                {
                    if (window is MainWindowNew win)
                    {
                        if (dragOverlay == null)
                        {
                            dragOverlay = new DragOverlay();
                        }
                        // Set on every show so the shared overlay takes no hit tests and drag
                        // events keep reaching the elements beneath it.
                        dragOverlay.IsHitTestVisible = false;
                        return win.ShowOverlay(dragOverlay);
                    }

                    return null;
                },
                SupportMultipleFiles = true,
                AllowedExtensions = ListenerNew.supportedExtensions.Select(x => "." + x).ToArray()
            };
        }

        /// <summary>
        /// An element already registered in either mode is ignored, so each element carries one set
        /// of handlers.
        /// </summary>
        public static void AttachDrag(UIElement element, DragManagerConfig config = null)
        {
            if (element == null)
                return;

            if (dragElements.ContainsKey(element))
                return;

            if (previewDragElements.ContainsKey(element))
                return;

            if (config == null)
            {
                // Same behaviour as BuildDefaultConfig, except that IsHitTestVisible is set only
                // when the shared overlay is first created here.
                config = new DragManagerConfig
                {
                    OnFilesDropped = files =>
                    {
                        if (files.Length > 1 && MainWindowNew.Instance != null)
                        {
                            var page = new BatchFileIdentificationPage(files);
                            MainWindowNew.Instance.Navigate.Page(page);
                        }
                        else
                        {
                            if (files.Length > 0)
                                ListenerNew.ListenFile(files[0]);
                        }
                    },
                    ShowOverlayFunc = window =>
                    {
                        if (window is MainWindowNew win)
                        {
                            if (dragOverlay == null)
                            {
                                dragOverlay = new DragOverlay();
                                dragOverlay.IsHitTestVisible = false;
                            }
                            return win.ShowOverlay(dragOverlay);
                        }

                        return null;
                    },
                    SupportMultipleFiles = true,
                    AllowedExtensions = ListenerNew.supportedExtensions.Select(x => "." + x).ToArray()
                };
            }

            dragElements[element] = config;
            element.AllowDrop = true;
            element.DragEnter += Grid_DragEnter;
            element.DragLeave += Grid_DragLeave;
            element.Drop += Grid_Drop;
        }

        public static void DeattachDrag(UIElement element)
        {
            if (element == null)
                return;

            if (!dragElements.ContainsKey(element))
                return;

            // Only an overlay recorded under this exact element is closed. In this mode overlays
            // are recorded under the priority winner, which may be a different element.
            if (currentOverlays.ContainsKey(element) && currentOverlays[element] != null)
            {
                currentOverlays[element]?.RequestClose();
                currentOverlays.Remove(element);
            }

            dragElements.Remove(element);
            element.DragEnter -= Grid_DragEnter;
            element.DragLeave -= Grid_DragLeave;
            element.Drop -= Grid_Drop;
        }

        static void Grid_DragEnter(object sender, DragEventArgs e)
        {
            if (!DragManager.EnableDrag)
            {
                return;
            }

            Debugg.WriteLine("Drag entered " + sender);

            // This is exact equality: a drag with only the left button passes, while the left
            // button plus Ctrl or Shift, or the right button, is ignored.
            if (e.KeyStates != DragDropKeyStates.LeftMouseButton)
                return;

            if (!(sender is UIElement root))
                return;

            if (!dragElements.ContainsKey(root))
                return;

            // The winning pair supplies the config, and the overlay is recorded under the winning
            // element, which is where leave and drop close it.
            (var winner, var config) = GetHighestPriorityPair(dragElements[root]);

            currentDragElement = root;

            if (dragOverlay == null)
            {
                dragOverlay = new DragOverlay();
            }

            selectedFiles = null;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var rawFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (rawFiles == null || rawFiles.Length == 0)
                {
                    // An empty file list marks the event handled even though nothing is shown.
                    e.Handled = true;
                    return;
                }

                var infos = rawFiles.Select(x => new FileInfo(x)).Where(f => f.Exists).ToArray();
                if (infos != null && infos.Length > 0)
                {
                    // Uses the winner's extension list, which may differ from the sender's own
                    // config.
                    var allowedExtensions = config.AllowedExtensions ?? ListenerNew.supportedExtensions.Select(x => "." + x).ToArray();

                    var valid = infos
                        .Where(item => allowedExtensions.Any(ext => string.Equals(ext, item.Extension, StringComparison.OrdinalIgnoreCase)))
                        .ToArray();

                    if (valid.Length > 0)
                    {
                        selectedFiles = valid;

                        if (config.ShowOverlayFunc != null)
                        {
                            var window = Window.GetWindow(root);
                            if (window != null)
                            {
                                var overlay = config.ShowOverlayFunc(window);

                                if (overlay != null)
                                {
                                    currentOverlays[winner] = overlay;

                                    if (overlay is DragOverlay dragOv)
                                    {
                                        if (config.SupportMultipleFiles && valid.Length > 1)
                                            dragOv.DragDropFileName.Text = $"{valid.Length} files";
                                        else
                                            dragOv.DragDropFileName.Text = valid[0].Name;

                                        // Handled is set only when the overlay is a DragOverlay.
                                        // Other overlay types are still recorded, but the event
                                        // keeps routing.
                                        e.Handled = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        static void Grid_DragLeave(object sender, DragEventArgs e)
        {
            if (!DragManager.EnableDrag)
            {
                return;
            }

            Debugg.WriteLine("Drag left " + sender);

            if (!(sender is UIElement element))
                return;

            if (!dragElements.ContainsKey(element))
                return;

            (var pair, var highestConfig) = GetHighestPriorityPair(dragElements[element]);

            // There is no nesting count in this mode, so any leave that reaches a registered
            // element closes the winner's overlay at once.
            element = pair;

            if (currentOverlays.TryGetValue(element, out var overlay) && overlay != null)
            {
                try
                {
                    overlay.RequestClose();
                }
                catch (Exception ex)
                {
                    Debugg.WriteLine("Error closing overlay: " + ex.Message);
                }
                finally
                {
                    // Removed even when RequestClose throws.
                    currentOverlays.Remove(element);
                }
            }

            selectedFiles = null;
            currentDragElement = null;
        }


        /// <summary>
        /// Finds the first registered element whose config is this exact instance. When none
        /// matches, it returns a default pair with a null key and value.
        /// </summary>
        static KeyValuePair<UIElement, DragManagerConfig> GetFromValue(DragManagerConfig config)
        {
            foreach (var kv in dragElements)
            {
                if (ReferenceEquals(kv.Value, config))
                    return kv;
            }

            return default;
        }

        /// <summary>
        /// Starts from the pair that owns defaultConfig, then takes any other config whose
        /// DropPriority is at least the current one. Because of &gt;=, ties move to the later entry
        /// in enumeration order. For example, with A=1, B=2, C=2 and a start at A, B replaces A and
        /// then C replaces B.
        /// </summary>
        static (UIElement, DragManagerConfig) GetHighestPriorityPair(DragManagerConfig defaultConfig)
        {
            var defaultPair = GetFromValue(defaultConfig);

            foreach (var kv in dragElements)
            {
                if (!ReferenceEquals(kv.Value, defaultPair.Value) && kv.Value.DropPriority >= defaultPair.Value.DropPriority)
                    defaultPair = kv;
            }
            return (defaultPair.Key, defaultPair.Value);
        }

        /// <summary>
        /// Same selection as GetHighestPriorityPair, but over configs only, without the owning
        /// element.
        /// </summary>
        static DragManagerConfig GetHighestPriorityConfig(DragManagerConfig defaultConfig)
        {
            var highestConfig = defaultConfig;

            foreach (var cfg in dragElements.Values)
            {
                if (!ReferenceEquals(cfg, highestConfig) && cfg.DropPriority >= highestConfig.DropPriority)
                    highestConfig = cfg;
            }
            return highestConfig;
        }

        /// <summary>
        /// Checks neither EnableDrag nor key states. It acts only on what the latest enter stored,
        /// using the winner's callback and overlay key.
        /// </summary>
        static void Grid_Drop(object sender, DragEventArgs e)
        {
            Debugg.WriteLine("dropped");

            if (!(sender is UIElement element))
                return;

            if (!dragElements.ContainsKey(element))
                return;

            (var pair, var highestConfig) = GetHighestPriorityPair(dragElements[element]);

            element = pair;

            DragManagerConfig config = highestConfig;

            if (selectedFiles != null && selectedFiles.Length > 0 && config.OnFilesDropped != null)
            {
                var files = selectedFiles.Select(f => f.FullName).ToArray();
                config.OnFilesDropped(files);
     
                if (config.CloseOverlayOnDrop && currentOverlays.TryGetValue(element, out var overlay) && overlay != null)
                {
                    try
                    {
                        overlay.RequestClose();
                    }
                    catch (Exception ex)
                    {
                        Debugg.WriteLine("Error closing overlay on drop: " + ex.Message);
                    }
                    finally
                    {
                        currentOverlays.Remove(element);
                    }
                }
            }

            // Reset whether or not a callback ran, so a later drop without a new enter does
            // nothing.
            selectedFiles = null;
            currentDragElement = null;
        }
    }
}
