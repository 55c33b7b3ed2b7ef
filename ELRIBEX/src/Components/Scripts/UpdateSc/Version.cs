/*
 * Holds the data for version checks. A Version stores integer number parts, a stage tag, a date
 * and a changelog. VersionList picks the entry with the highest number parts. UpdateData and
 * UpdateEventArgs carry the fetched update information and the outcome of a check.
 */
namespace ELRIBEX.Components.Scripts.UpdateSc
{
    public struct Version
    {
        public DateTime VersionDate { readonly get => versionDate; set => versionDate = value; }
        public VersionStage VersionTag { readonly get => versionTag; set => versionTag = value; }

        public string ChangeLog { get; set; }
        /// <summary>
        /// A public array field; copying the struct copies the reference, so copies share the same
        /// parts array.
        /// </summary>
        public int[] version;

        private DateTime versionDate;
        private VersionStage versionTag;

        /// <summary>
        /// The default version is a single part 0 with the Alpha tag.
        /// </summary>
        public Version()
        {
            VersionDate = new DateTime();
            VersionTag = VersionStage.Alpha;
            version = new int[1];
            ChangeLog = string.Empty;
        }
        /// <summary>
        /// Characters other than digits and dots are skipped. "v1.2.3" parses to [1,2,3], "1..2" to
        /// [1,0,2], "1." to [1,0], and "" to an empty array.
        /// </summary>
        public Version(string version, VersionStage versionTag, string changeLog = "")
        {
            List<int> nums = new List<int>(4);
            int current = 0;
            bool seenDigit = false;

            foreach (char c in version)
            {
                if (c == '.')
                {
                    nums.Add(current);
                    current = 0;
                    seenDigit = false;
                }
                else if (char.IsDigit(c))
                {
                    current = current * 10 + (c - '0');
                    seenDigit = true;
                }
            }

            if (seenDigit || version.EndsWith('.'))
                nums.Add(current);

            this.version = nums.ToArray();
            VersionTag = versionTag;
            // The date is the moment of parsing, not a value read from the string.
            VersionDate = DateTime.Now;
            ChangeLog = changeLog;
        }
        public override string ToString()
        {
            return $"{this.GetVersionText()} | {VersionDate}";
        }
    }

    public class VersionList : List<Version>
    {
        /// <summary>
        /// Only the number parts are compared, so the tag is ignored; among equal entries the first
        /// one wins, and an empty list returns null.
        /// </summary>
        public Version? GetLatest()
        {
            Version? latest = Count > 0 ? this[0] : null;
            for (int i = 0; i < Count; i++)
            {
                if (latest.Value.ComparePartsTo(this[i]) < 0)
                {
                    latest = this[i];
                }
            }
            return latest;
        }
    }

    /// <summary>
    /// The link and URL fields are carried as given; the update-check code here reads only
    /// UpdateChangeLog.
    /// </summary>
    public class UpdateData
    {
        public string UpdateUrl { get; set; }
        public string DownloadLink { get; set; }
        public string AutoUpdateUrl { get; set; }
        public string InstallerUpdateUrl { get; set; }
        public VersionList UpdateChangeLog { get; set; }
    }

    public class UpdateEventArgs : EventArgs
    {
        public bool UpdateAvailable { get; set; }
        public UpdateData? Data { get; set; }
    }
}
