using ELRIBEX.Components.Data;
using ELRIBEX.Components.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ELRIBEX.Components.Inbox
{
    /// <summary>
    /// The inbox of the launch data: its items, and which of them the user has read (kept in the data folder).
    /// </summary>
    public static partial class InboxManager
    {
        private static SaveFile<List<string>> readFile;
        private static SaveFile<List<string>> ReadFile => readFile ??= new SaveFile<List<string>>(Path.Combine(Files.DataFolder, "inbox_read.json"));

        /// <summary>The inbox last received; null until the launch data arrived.</summary>
        public static InboxWrapper Current { get; private set; }

        /// <summary>Raised (on the data thread) with each inbox the launch data brings.</summary>
        public static event Action<InboxWrapper> InboxReceived;

        private static bool started;

        /// <summary>Listens for the launch data's inbox section; a handler given here also gets the current inbox at once.</summary>
        public static void Register(Action<InboxWrapper> handler)
        {
            if (!started)
            {
                started = true;
                StartDataGetter.Instance.Register(StartDataGetter.DataType.Inbox, (_, root) =>
                {
                    Current = root?.inbox ?? new InboxWrapper();
                    InboxReceived?.Invoke(Current);
                });
            }
            InboxReceived += handler;
            if (Current != null)
                handler(Current);
        }

        public static bool IsRead(string id) => ReadIds().Contains(id);

        public static int UnreadCount(InboxWrapper inbox) =>
            inbox?.items?.Count(i => i != null && !IsRead(i.id)) ?? 0;

        public static void MarkRead(string id)
        {
            var ids = ReadIds();
            if (string.IsNullOrEmpty(id) || ids.Contains(id))
                return;
            ids.Add(id);
            ReadFile.SetSaveData(ids, true);
        }

        private static List<string> ReadIds() => ReadFile.GetLoadedData() ?? new();
    }
}
