/*
 * Extension methods that compare Version values and format them as text. IsNewer ranks a Custom
 * tag above every other version. Otherwise it compares the number parts one by one and breaks a
 * tie by the order of the VersionStage enum. GetVersionText and GetVersionTextNoSpace build
 * display strings and file-name-style strings from the number parts and the tag.
 */
using System.Text;

namespace ELRIBEX.Components.Scripts.UpdateSc
{
    public static class UpdateEx
    {
        /// <summary>
        /// Custom is checked on the left side first, so when both versions are Custom the result is
        /// true.
        /// </summary>
        public static bool IsNewer(this Version @this, Version version)
        {
            if (@this.VersionTag == VersionStage.Custom)
                return true;
            else if (version.VersionTag == VersionStage.Custom)
                return false;

            int compared = @this.ComparePartsTo(version);
            if (compared == 0)
            {
                // Will return true if local version is greater than online version (Example: local version ReleaseCandidate but online version is Beta)
                if (@this.VersionTag > version.VersionTag)
                    return true;
                else
                    return false;
            }

            return compared > 0;
        }

        /// <summary>
        /// Compares the number parts one by one (a missing part counts as 0), so 1.10 is above 1.9.
        /// </summary>
        public static int ComparePartsTo(this Version @this, Version version)
        {
            int length = Math.Max(@this.version.Length, version.version.Length);
            for (int i = 0; i < length; i++)
            {
                int mine = i < @this.version.Length ? @this.version[i] : 0;
                int theirs = i < version.version.Length ? version.version[i] : 0;
                if (mine != theirs)
                    return mine.CompareTo(theirs);
            }
            return 0;
        }

        /// <summary>
        /// A missing left version counts as newer.
        /// </summary>
        public static bool IsNewer(this Version? @this, Version version)
        {
            if (@this == null)
                return true;

            return @this.Value.IsNewer(version);
        }

        /// <summary>
        /// The part digits are joined and then padded to seven digits; [1,2,3] gives "123", then
        /// "1230000", then 1230000, and an empty array gives 0.
        /// </summary>
        public static int GetVersionInt(this Version @this)
        {
            string version = "";
            for (int i = 0; i < @this.version.Length; i++)
            {
                version += @this.version[i].ToString();
            }
            version = version.PadRight(7, '0');
            return int.Parse(version);
        }

        public static string GetVersionText(this Version @this)
        {
            return GetVersionTextWith(@this, '.');
        }

        /// <summary>
        /// Parts [1,2] with the Beta tag and '.' give "1.2 Beta"; a Release tag adds no suffix.
        /// </summary>
        public static string GetVersionTextWith(this Version @this, char splitter)
        {
            StringBuilder builder = new();
            for (int i = 0; i < @this.version.Length; i++)
            {
                builder.Append(@this.version[i]);
                if (i != @this.version.Length - 1)
                    builder.Append(splitter);
            }
            if (@this.VersionTag == VersionStage.Release)
                return builder.ToString();

            builder.Append(' ');
            builder.Append(@this.VersionTag);

            return builder.ToString();
        }

        public static string GetVersionTextNoSpace(this Version @this)
        {
            // Parts [1,2] with the Beta tag give "1_2_Beta".
            return @this.GetVersionTextWith('_').Replace(' ', '_');
        }
    }
}
