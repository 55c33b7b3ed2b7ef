/*
 * Shows Windows toast notifications through the Community Toolkit compat API, with a title, body
 * text and optional buttons, and routes activations back to .NET callbacks. Show builds the
 * content, attaches an Activated handler that runs callbacks on the WPF dispatcher, and reports
 * whether the toast was shown. ShowAsync does the same work on a thread-pool thread.
 */
using GarmeTo;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Windows.Foundation;
using Windows.UI.Notifications;

namespace ELRIBEX.Components
{
    internal class ToastNot
    {
        /// <summary>
        /// Each instance's Guid becomes its button's activation argument, which is how a click is
        /// matched back to the right OnClick.
        /// </summary>
        public class ToastButton
        {
            public ToastButton()
            {
                Guid = Guid.NewGuid();
            }
            public ToastButton(string text, Action OnClick)
            {
                Guid = Guid.NewGuid();
                Text = text;
                this.OnClick = OnClick;
            }

            public ToastButton(string text, Action OnClick, ToastActivationType toastActivationType)
            {
                Guid = Guid.NewGuid();
                Text = text;
                this.OnClick = OnClick;
                ToastActivationType = toastActivationType;
            }

            public string Text { get; set; }
            public Action OnClick { get; set; }
            public ToastActivationType ToastActivationType { get; set; }
            public Guid Guid { get; init; }
        }

        public static async Task<bool> ShowAsync(string text, string title, Action OnToastActivated = null, ToastDuration duration = ToastDuration.Short, ToastButton[] toastButtons = null)
        {
            return await Task.Run(() =>
            {
                return Show(text, title, OnToastActivated, duration, toastButtons);
            });
        }

        public static bool Show(string text, string title, Action OnToastActivated = null, ToastDuration duration = ToastDuration.Short, ToastButton[] toastButtons = null)
        {
            try
            {
                ToastNotifierCompat notifier = ToastNotificationManagerCompat.CreateToastNotifier();

                // Any notifier setting other than Enabled means nothing is built and false is
                // returned.
                if (notifier.Setting != NotificationSetting.Enabled)
                {
                    return false;
                }

                var builder = new ToastContentBuilder()
                      .SetToastDuration(duration)
                      .AddText(title)
                      .AddText(text);

                if (toastButtons != null)
                    foreach (var btn in toastButtons)
                    {
                        builder.AddButton(btn.Text, btn.ToastActivationType, btn.Guid.ToString());
                    }


                    var toast = new ToastNotification(builder.GetToastContent().GetXml());

                    // The general callback runs for every activation, button clicks included,
                    // before the button lookup. Both callbacks go through Dispatcher.Invoke, so
                    // the activation thread blocks until the UI thread has run them.
                    toast.Activated += (s, e) =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            OnToastActivated?.Invoke();
                        });
                        if (e is not ToastActivatedEventArgs args)
                            return;

                        if (toastButtons == null)
                            return;
                        // Buttons are found by comparing each Guid string with the activation
                        // arguments; with no match, only OnToastActivated has run.
                        var button = toastButtons.FirstOrDefault(x => x.Guid.ToString() == args.Arguments);

                        if (button is null)
                            return;
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            button.OnClick?.Invoke();
                        });
                    };


                notifier.Show(toast);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, from creating the notifier to showing the toast, is logged and
                // reported as false.
                GarmeTo.Debugg.WriteLine(ex.Message);
                return false;
            }
        }

        public static void Test()
        {
        }
    }
}
