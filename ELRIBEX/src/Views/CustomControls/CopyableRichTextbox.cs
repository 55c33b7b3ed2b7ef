/*
 * A rich text box whose Ctrl+C copies plain text through ClipboardControl. It copies the
 * selection, or the whole document when nothing is selected, and skips the default copy handling.
 */
using ELRIBEX.Components.Scripts;
using System;
using System.Windows.Input;

namespace ELRIBEX.Views.CustomControls
{
	public class CopyableRichTextBox : System.Windows.Controls.RichTextBox
	{
		public CopyableRichTextBox() : base()
		{
		}

		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			// Only Ctrl alone matches, so combinations such as Ctrl+Shift+C go to the base
			// handler.
			if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
			{
				CustomCopy();
				e.Handled = true;
			}
			else
			{
				base.OnKeyDown(e);
			}
		}

		/// <summary>
		/// Returns the result of ClipboardControl.Copy. With an empty or missing selection the
		/// whole document is copied.
		/// </summary>
		public bool CustomCopy()
		{
			if (this.Selection != null)
			{
				if (!this.Selection.IsEmpty)
				{
					return ClipboardControl.Copy(GetSelectedText());
				}
				return ClipboardControl.Copy(GetAllText());
			}
			else
			{
				return ClipboardControl.Copy(GetAllText());
			}
		}

		public string GetAllText()
		{
			try
			{
				// Any failure while reading the range yields an empty string rather than an
				// exception.
				var textRange = new System.Windows.Documents.TextRange(this.Document.ContentStart, this.Document.ContentEnd);
				return textRange.Text;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		public string GetSelectedText()
		{
			try
			{
				var textRange = new System.Windows.Documents.TextRange(this.Selection.Start, this.Selection.End);
				return textRange.Text;
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
	}
}
