/*
 * Extension methods that read plain text from a WPF RichTextBox, either the current selection or
 * the whole document, by wrapping the relevant positions in a TextRange.
 */
using System.Windows.Controls;
using System.Windows.Documents;

namespace ELRIBEX.Components.Helpers
{
    public static class RichtextboxExtension
    {
        public static string GetSelectedText(this RichTextBox rtb)
        {
            return new TextRange(rtb.Selection.Start, rtb.Selection.End).Text;
        }

        public static string GetAllText(this RichTextBox rtb)
        {
            return new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Text;
        }
    }
}
