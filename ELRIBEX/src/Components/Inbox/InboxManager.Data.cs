/*
 * Data shapes of the inbox: a wrapper with an item list that starts empty, and items with id,
 * title, body, link and date.
 */
using System;
using System.Collections.Generic;

namespace ELRIBEX.Components.Inbox
{
    public static partial class InboxManager
    {
        /// <summary>The launch data's inbox section.</summary>
        public class InboxWrapper
        {
            public List<InboxItem> items = new();
        }

        public class InboxItem
        {
            /// <summary>
            /// MarkRead ignores an empty id, so such an item always stays unread.
            /// </summary>
            public string id;
            public string title;
            public string body;
            public string url;
            public DateTime date;
        }
    }
}
