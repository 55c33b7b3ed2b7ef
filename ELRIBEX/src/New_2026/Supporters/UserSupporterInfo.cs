using System;

namespace ELRIBEX.New_2026.Supporters
{
    /// <summary>
    /// The user's subscription from the launch data (moved out of SupporterSystem so its rules run without WPF).
    /// </summary>
    public class UserSupporterInfo
    {
        public string plan { get; set; } = string.Empty;

        public string supporter_type { get; set; }

        public string plan_expires_at { get; set; } = string.Empty;

        public string polar_customer_id { get; set; }

        public string patreon_customer_id { get; set; }

        public string next_invoice_type { get; set; }

        /// <summary>
        /// Expiry shifted one minute earlier; an unparsable or empty date gives MinValue, which
        /// makes IsExpired true.
        /// </summary>
        public DateTime RenewDate
        {
            get
            {
                if (DateTime.TryParse(plan_expires_at, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var result))
                    return result - TimeSpan.FromMinutes(1);
                else
                    return DateTime.MinValue;
            }
        }

        /// <summary>
        /// The tier argument is ignored; any unexpired plan counts.
        /// </summary>
        public bool IsSupporter(SupporterSystem.SupporterTiers tier = SupporterSystem.SupporterTiers.Supporter)
        {
            return !IsExpired();
        }

        public bool IsExpired() => DateTime.UtcNow > RenewDate;

        // true if Patreon: either the plan string explicitly says Patreon or the patreon customer id is set
        public bool IsPatreonPlan =>
            (plan ?? string.Empty).StartsWith("patreon", StringComparison.OrdinalIgnoreCase)
            || !string.IsNullOrEmpty(patreon_customer_id);

        // Polar whenever the plan is not Patreon
        public bool IsPolarPlan => !IsPatreonPlan;

        // numeric tier, defaults to 1
        public int TierNumber
        {
            // supporter_type like "x_2" gives 2; a missing or non-numeric second part gives 1.
            get
            {
                if (supporter_type == null) return 1;

                var parts = supporter_type.Split('_', StringSplitOptions.None);
                if (parts.Length >= 2 && int.TryParse(parts[1], out var n)) return n;
                return 1;
            }
        }

        // user-friendly label for platform
        public string PlatformLabel => IsPatreonPlan ? "Patreon" : "Polar";

        // user-friendly tier label (MRA Supporter / MRA Supporter Plus / MRA Sponsor)
        public string TierLabel
        {
            get
            {
                switch (TierNumber)
                {
                    case 2: return "MRA Supporter Plus";
                    case 3: return "MRA Sponsor";
                    default: return "MRA Supporter";
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the invoice type.
        /// </summary>
        public bool IsCancelling => next_invoice_type == "cancellation";
        public bool IsDeclined => next_invoice_type == "declined";
    }

    public static partial class SupporterSystem
    {
        public enum SupporterTiers
        {
            None = 0,
            Supporter = 1,
        }
    }
}
