/*
 * Gates features on the Supporter tier: it asks SupporterSystem whether the user holds that tier
 * and, if not, awaits the feature-locked overlay on the main window.
 */
using ELRIBEX.Components.Data;
using ELRIBEX.New_2026.Supporters;
using static ELRIBEX.New_2026.Supporters.SupporterSystem;
using ELRIBEX.Views.Overlay;

namespace ELRIBEX.Components
{
    public static class SupporterManager
    {
        public static async Task<bool> EnsureIsSupporter()
        {
            var x = await SupporterSystem.IsSupporter(SupporterSystem.SupporterTiers.Supporter);

            if (x)
            {
                return true;
            }

            // The overlay is awaited before returning false, so callers resume only after that
            // call completes.
            await ShowFeatureLockedDialog();
            return false;
        }

        public static async Task ShowFeatureLockedDialog()
        {
            await ((IOverlayDisplay)MainWindow.Instance).ShowOverlayAsync(IOverlay.SupporterFeatureLocked());
        }

        public static async Task ShowSupportUs()
        {
            var x = await SupporterSystem.IsSupporter(SupporterSystem.SupporterTiers.Supporter);

            if (x)
            {
                return;
            }

            await ShowFeatureLockedDialog();
        }

    }
}
