/*
 * Defines the serialized backup content: history and liked songs stored as MusicBackup records of
 * identifiers and links. MusicBackup copies ids, the Shazam link, the album, the first artist and
 * the ISRC out of a NewMusic. It can rebuild a sparse NewMusic from these fields and match itself
 * against an identifier or a NewMusic. Extension methods map whole sequences in either direction,
 * and the backward direction runs Utils.GetMusics on a thread-pool task. OldMusicBackup is a
 * separate record with a single Id and no Apple id.
 */
using JadShazamAPI.Components.New;
using ELRIBEX.Components.firebase;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace ELRIBEX.Components.Data.Backup
{
    public class BackupData : StringStream
    {
        public class OldMusicBackup
        {
            public string Id { get; set; } = string.Empty;
            public string ShazamUrl { get; set; } = string.Empty;
            public string RelatedUrl { get; set; } = string.Empty;
            public string LyricLink { get; set; } = string.Empty;
            public string AlbumId { get; set; } = string.Empty;
            public string ArtistId { get; set; } = string.Empty;
            public string ISRC { get; set; } = string.Empty;


            /// <summary>
            /// Marks this constructor for Newtonsoft.Json, which creates the object with it and
            /// then fills the properties.
            /// </summary>
            [JsonConstructor]
            public OldMusicBackup() { }
        }


        [DebuggerDisplay("{ISRC} | {ShazamId} | {AppleId}")]
        public class MusicBackup
        {
            public string ShazamId { get; set; } = string.Empty;
            public string AppleId { get; set; } = string.Empty;

            public string ShazamUrl { get; set; } = string.Empty;

            public string RelatedUrl { get; set; } = string.Empty;
            public string LyricLink { get; set; } = string.Empty;
            public string AlbumId { get; set; } = string.Empty;
            public string ArtistId { get; set; } = string.Empty;
            public string ISRC { get; set; } = string.Empty;

            /// <summary>
            /// The attribute makes Newtonsoft.Json use this empty constructor rather than the one
            /// taking a NewMusic.
            /// </summary>
            [JsonConstructor]
            public MusicBackup()
            {
                
            }

            public MusicBackup(NewMusic music)
            {
                ShazamId = music.ShazamId;
                AppleId = music.AppleId;

                RelatedUrl = music.RelatedSongLink;

                // ShazamUrl is only set when the links hold a Shazam entry, and a null entry
                // becomes an empty string.
                if (music.Links.TryGet(Link.Shazam, out string? shazamUrl))
                    ShazamUrl = shazamUrl ?? "";

                AlbumId = music.Album.Id;
                // Only the first artist's id is kept, so a rebuilt song has at most that one
                // artist identifier.
                ArtistId = music.Artists.GetFirstIdentifier().Id;

                ISRC = music.ISRC;
            }

            /// <summary>
            /// Builds a new NewMusic carrying only the ids, the Shazam link, the album, a single
            /// artist and the ISRC; every other field keeps its default.
            /// </summary>
            public NewMusic GetMusic(bool forceGetDetails)
            {
                return new NewMusic()
                {
                    ShazamId = GetShazamId(),
                    AppleId = string.IsNullOrEmpty(AppleId) ? string.Empty : AppleId,

                    Links = new Links()
                    {
                        Shazam = ShazamUrl
                    },

                    Album = AlbumId.ToIdentifierFromId(),
                    Artists = ArtistId.ToIdentifierFromId().ToArray(),
                    ISRC = ISRC
                };
            }

            /// <summary>
            /// The id taken from ShazamUrl wins over the stored ShazamId; if both are empty the
            /// result is an empty string.
            /// </summary>
            public string GetShazamId()
            {
                if (!string.IsNullOrEmpty(ShazamUrl))
                    return NewMusicExtensions.GetShazamId(ShazamUrl);
                if (!string.IsNullOrEmpty(ShazamId))
                    return ShazamId;
                return string.Empty;
            }

            /// <summary>
            /// Compares against the Shazam id, then the Apple id, then the ISRC; empty fields of
            /// this record never match, and a null or empty argument returns false.
            /// </summary>
            internal bool MatchesId(string music_id)
            {
                if (string.IsNullOrEmpty(music_id))
                    return false;

                string musicShazamId = GetShazamId();
                if (!string.IsNullOrEmpty(musicShazamId) && music_id == musicShazamId)
                    return true;

                if (!string.IsNullOrEmpty(AppleId) && music_id == AppleId)
                    return true;


                if (!string.IsNullOrEmpty(ISRC) && music_id == ISRC)
                    return true;


                return false;
            }

            /// <summary>
            /// Tries the song's Apple id, Shazam id and generic Id in turn, and finally any Old_
            /// ids kept in OtherInfo.
            /// </summary>
            internal bool MatchesId(NewMusic music)
            {
                if (music == null)
                    return false;

                return MatchesId(music.GetAppleId()) ||
                    MatchesId(music.GetShazamId()) ||
                    MatchesId(music.Id) || CheckOldIds(music);
            }

            private bool CheckOldIds(NewMusic music)
            {
                // The Old_ entries are optional; a null value returns false through the empty
                // check in MatchesId.
                if (music.OtherInfo.TryGet("Old_ShazamId", out string? oldShazamId) && MatchesId(oldShazamId!))
                    return true;
                if (music.OtherInfo.TryGet("Old_AppleId", out string? oldAppleId) && MatchesId(oldAppleId!))
                    return true;

                return false;
            }
        }


        /// <summary>
        /// Both sequences stay null until they are assigned, since the constructor leaves them
        /// unset.
        /// </summary>
        public IEnumerable<MusicBackup> History;
        public IEnumerable<MusicBackup> LikedMusics;

        public BackupData() { }
    }

    public static class MusicBackupExtensions
    {
        public static IEnumerable<BackupData.MusicBackup> ToMusicBackupEnumerable(this IEnumerable<JadShazamAPI.Components.New.NewMusic> musics)
        {
            return musics.Select(x => new BackupData.MusicBackup(x));
        }

        public static Task<IEnumerable<NewMusic>> ToMusicEnumerable(this IEnumerable<BackupData.MusicBackup> musics, bool forceGetDetails = false)
        {
            // Task.Run moves the GetMusics call off the calling thread, which can be the UI
            // thread.
            return Task.Run(() => Utils.GetMusics(musics, forceGetDetails));
        }
    }
}
