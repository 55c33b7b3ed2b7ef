using ELRIBEX.Components.Scripts;
using Lepo.i18n;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ELRIBEX.Components.Inbox
{
    /// <summary>
    /// The MainMenu inbox: the server's inbox items, unread ones in bold; a click marks an item read and opens its link.
    /// </summary>
    public partial class InboxPanel : UserControl
    {
        /// <summary>Raised with the number of unread items after each update and each item read.</summary>
        public event Action<int> UnreadCountChanged;

        private InboxManager.InboxWrapper inbox;

        public InboxPanel()
        {
            InitializeComponent();
            EmptyText.Text = Translator.String("inbox.empty");
        }

        public class Row
        {
            public InboxManager.InboxItem Item { get; init; }
            public string Title => Item.title;
            public string Body => Item.body;
            public string DateText => Item.date == default ? "" : Item.date.ToLocalTime().ToString("d");
            public FontWeight TitleWeight => InboxManager.IsRead(Item.id) ? FontWeights.Normal : FontWeights.Bold;
        }

        public void UpdateInbox(InboxManager.InboxWrapper inbox)
        {
            this.inbox = inbox;
            var rows = inbox?.items?.Where(i => i != null).OrderByDescending(i => i.date).Select(i => new Row { Item = i }).ToList() ?? [];
            ItemsList.ItemsSource = rows;
            EmptyText.Visibility = rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            UnreadCountChanged?.Invoke(InboxManager.UnreadCount(inbox));
        }

        private void Item_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.Tag is not Row row)
                return;
            InboxManager.MarkRead(row.Item.id);
            UpdateInbox(inbox);
            if (!string.IsNullOrEmpty(row.Item.url))
                Misc.OpenUrl(row.Item.url);
        }
    }
}
