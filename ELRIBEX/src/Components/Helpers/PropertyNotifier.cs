/*
 * Four base classes, for the WPF Page, UserControl and Window and the Wpf.Ui FluentWindow, each
 * implement INotifyPropertyChanged with the same NotifyPropertyChanged helper. Derived views call
 * the helper from a property setter, and CallerMemberName fills in that setter's property name so
 * that bindings on the derived type refresh.
 */
using Wpf.Ui.Controls;

namespace ELRIBEX.Components.Helpers
{
    public class PropertyNotifierPage : System.Windows.Controls.Page, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// When called with no argument inside a setter, the name is that property's; an empty name
        /// returns early, so this helper cannot send the empty-name signal that bindings read as
        /// "all properties changed".
        /// </summary>
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return; // 避免触发无效事件
            }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public class PropertyNotifierUserControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return; // 避免触发无效事件
            }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public class PropertyNotifierWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return; // 避免触发无效事件
            }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public class PropertyNotifierFluentWindow : FluentWindow, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The FluentWindow variant behaves like the other three and raises PropertyChanged with
        /// the window itself as sender.
        /// </summary>
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return; // 避免触发无效事件
            }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
