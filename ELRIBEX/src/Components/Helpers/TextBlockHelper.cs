/*
 * Lets XAML bind an HTML-like string to any TextBlock as an attached property. Each change clears
 * the TextBlock's inlines and adds the Span that a shared SimpleHtmlToInlineConverter produces.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ELRIBEX.Components.Helpers
{
    public static class TextBlockHelper
    {
        public static readonly DependencyProperty HtmlTextProperty =
            DependencyProperty.RegisterAttached("HtmlText", typeof(string), typeof(TextBlockHelper), new PropertyMetadata(null, OnHtmlTextChanged));

        public static string GetHtmlText(DependencyObject obj)
            => (string)obj.GetValue(HtmlTextProperty);

        public static void SetHtmlText(DependencyObject obj, string value)
            => obj.SetValue(HtmlTextProperty, value);

        private static void OnHtmlTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The value is stored on other element types too, but nothing is rendered for them.
            if (d is not TextBlock textBlock)
                return;

            textBlock.Inlines.Clear();

            // The inlines are already cleared, so a result that is not a Span leaves the TextBlock
            // empty.
            if (Converter.Convert(e.NewValue, typeof(Span), null, System.Globalization.CultureInfo.CurrentCulture) is Span result)
                textBlock.Inlines.Add(result);
        }

        private static readonly SimpleHtmlToInlineConverter Converter = new();
    }
}
