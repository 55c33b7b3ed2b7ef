using ELRIBEX.Views.Overlay;
using System.Windows;

namespace ELRIBEX.Components.Scripts
{
    /// <summary>
    /// What a drop target accepts and what a drop does.
    /// </summary>
    public class DragManagerConfig
    {
        public Action<string[]> OnFilesDropped { get; set; }
        public Func<Window, IOverlay> ShowOverlayFunc { get; set; }
        public bool SupportMultipleFiles { get; set; }
        /// <summary>
        /// Dotted extensions such as ".mp3"; null accepts what the listener supports.
        /// </summary>
        public string[]? AllowedExtensions { get; set; }
        public bool CloseOverlayOnDrop { get; set; } = true;
        public int DropPriority { get; set; }
    }
}
