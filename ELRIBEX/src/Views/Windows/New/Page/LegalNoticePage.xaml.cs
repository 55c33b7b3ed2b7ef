/*
 * Code-behind for a page with no logic of its own; the constructor only builds the content defined
 * in XAML.
 */
using System.Windows.Controls;
using Lepo.i18n;
using Wpf.Ui.Controls;

namespace ELRIBEX.Views.Windows.New.Page;

/// <summary>
/// Interaction logic for LegalNoticePage.xaml
/// </summary>
public partial class LegalNoticePage : System.Windows.Controls.Page
{
    public LegalNoticePage()
    {
        InitializeComponent();
    }
}
