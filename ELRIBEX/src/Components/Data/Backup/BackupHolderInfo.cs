/*
 * Records backup slots in a dictionary keyed by slot number, created empty, whose entries hold
 * whether each slot is backed up, when, and its liked and history song counts.
 */
using System;
using System.Collections.Generic;

namespace ELRIBEX.Components.Data.Backup
{
    public class BackupHolderInfo : StringStream
    {
        public class BackupDataInfo
        {
            public bool IsBackedUp { get; set; }
            public DateTime BackupDate { get; set; }

            public int LikedMusicAmount { get; set; }
            public int HistoryMusicAmount { get; set; }
        }

        public Dictionary<int, BackupDataInfo> slots;

        public BackupHolderInfo()
        {
            slots = new Dictionary<int, BackupDataInfo>();
        }
    }
}
