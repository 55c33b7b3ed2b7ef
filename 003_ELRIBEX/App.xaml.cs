using System.Windows;

namespace ELRIBEX
{
    public partial class App : System.Windows.Application
    {
    }
}
