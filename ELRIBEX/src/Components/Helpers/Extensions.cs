using System.IO;
using System.Text;

namespace ELRIBEX.Components.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// The UTF-8 bytes of the text as a readable stream at position 0.
        /// </summary>
        public static Stream GetStreamFromString(this string s) => new MemoryStream(Encoding.UTF8.GetBytes(s ?? string.Empty));
    }
}
