/*
 * Static log hook with a settable DisableLog flag; WriteLine does nothing.
 */
namespace GarmeTo
{
    public class Debugg
    {
        public static bool DisableLog {  get; set; }
        public static void WriteLine(string message)
        {

        }
    }
}
