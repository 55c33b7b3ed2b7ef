/*
 * Static log sink whose WriteLine accepts a message and does nothing.
 */
namespace GarmeTo
{
    public class DebugLog
    {
        public static void WriteLine(string message)
        {

        }
    }
}
