/*
 * Holds the visual prompt with a title, a body and one or two buttons. It is a plain control, so
 * the host classes supply the callbacks that record a result and close the overlay.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ELRIBEX.Views.Overlay;

public partial class MessagePromptOverlay : UserControl
{

    private readonly Action _onPrimary;
    private readonly Action _onSecondary;
    public MessagePromptOverlay(
        string title,
        string body,
        string primaryText,
        Action onPrimary,
        string? secondaryText = null,
        Action? onSecondary = null)
    {
        InitializeComponent();

        TitleText.Text = title ?? string.Empty;
        BodyText.Text = body ?? string.Empty;

        // A null or whitespace primaryText is shown as "OK".
        PrimaryButton.Content = string.IsNullOrWhiteSpace(primaryText) ? "OK" : primaryText;
        // A null callback becomes a no-op, so clicking a button never invokes a null delegate.
        _onPrimary = onPrimary ?? (static () => { });
        _onSecondary = onSecondary ?? (static () => { });

        // The secondary button is collapsed unless it has non-blank text. For example, null or "
        // " hides it.
        if (!string.IsNullOrWhiteSpace(secondaryText))
        {
            SecondaryButton.Content = secondaryText;
            SecondaryButton.Visibility = Visibility.Visible;
        }
        else
        {
            SecondaryButton.Visibility = Visibility.Collapsed;
        }
    }
    private void PrimaryButton_Click(object sender, RoutedEventArgs e) => _onPrimary();


    private void SecondaryButton_Click(object sender, RoutedEventArgs e) => _onSecondary();
}
