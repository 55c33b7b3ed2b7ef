/*
 * Terms acceptance overlay: a checkbox records acceptance, and a validation message can be shown
 * and is hidden once the box is checked. Its two buttons open the terms and privacy pages, whose
 * addresses come from DynamicValues with built-in fallbacks.
 */
using ELRIBEX.Components.Data;
using ELRIBEX.Components.Scripts;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Views.Overlay
{
	public partial class TermsOfServiceOverlay : UserControl
	{
		/// <summary>
		/// An indeterminate checkbox state (null) counts as not accepted.
		/// </summary>
		public bool IsAccepted => AcceptCheckBox.IsChecked ?? false;

		private string _tosUrl = "https://app.example/terms";
		private string _privacyUrl = "https://app.example/privacy";

		public TermsOfServiceOverlay()
		{
			InitializeComponent();
		}

		public void ShowValidationError()
		{
			ValidationText.Visibility = Visibility.Visible;
		}

		private void AcceptCheckBox_Changed(object sender, RoutedEventArgs e)
		{
			// Unchecking does not bring the message back; only ShowValidationError shows it.
			if (AcceptCheckBox.IsChecked ?? false)
			{
				ValidationText.Visibility = Visibility.Collapsed;
			}
		}

		private void TosButton_Click(object sender, RoutedEventArgs e)
		{
			// The key from DynamicValues takes precedence, and the field value is used as the
			// fallback.
			Misc.OpenUrl(DynamicValues.Instance.Get("tos.url", _tosUrl));
		}

		private void PrivacyButton_Click(object sender, RoutedEventArgs e)
		{
			Misc.OpenUrl(DynamicValues.Instance.Get("privacy.url", _privacyUrl));
		}
	}
}
