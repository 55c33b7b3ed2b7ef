/*
 * Shows a support prompt card with a title, a description, a primary button, an optional secondary
 * button and an optional icon glyph, and forwards button clicks to the callbacks it is given. Null
 * texts become empty strings, and null callbacks become no-ops, so the click handlers can call
 * them without checking.
 */
namespace ELRIBEX.Support
{
    using System;
    using System.Windows.Controls;

    public partial class SupportOverlayView : UserControl
    {
        private readonly Action _onPrimary;
        private readonly Action _onSecondaryOrClose;

        public SupportOverlayView(
            string title,
            string description,
            string primaryButton,
            string secondaryButton,
            Action onPrimary,
            Action onSecondaryOrClose,
            string iconText = "❤")
        {
            InitializeComponent();

            TitleText.Text = title ?? string.Empty;
            DescriptionText.Text = description ?? string.Empty;

            PrimaryButton.Content = primaryButton ?? string.Empty;

            _onPrimary = onPrimary ?? (() => { });
            _onSecondaryOrClose = onSecondaryOrClose ?? (() => { });

            // A null, empty or whitespace-only label collapses the secondary button, leaving only
            // the primary action visible.
            if (!string.IsNullOrWhiteSpace(secondaryButton))
            {
                SecondaryButton.Content = secondaryButton;
                SecondaryButton.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                SecondaryButton.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The same rule applies to the glyph: blank icon text collapses the icon element.
            if (!string.IsNullOrWhiteSpace(iconText))
            {
                // Optional: put an icon glyph in IconText
                IconText.Text = iconText;
                IconText.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                IconText.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void PrimaryButton_Click(object sender, System.Windows.RoutedEventArgs e) => _onPrimary();

        private void SecondaryButton_Click(object sender, System.Windows.RoutedEventArgs e) => _onSecondaryOrClose();
    }
}
