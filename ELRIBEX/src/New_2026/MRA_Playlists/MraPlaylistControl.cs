/*
 * Keeps the signed-in user's playlists in memory as a singleton, backed by a local cache and a
 * JSON file in Firebase Storage. GetAllAsync loads them once per session. It prefers the cache and
 * then syncs from the cloud in the background, and a task gate makes callers that arrive during
 * that load wait for it. Mutating methods edit UserPlaylists, write the cache and raise static
 * events. The handlers that Init attaches turn those events into a debounced save, which uploads
 * the whole list and rewrites the cache. Events raised before GetAllAsync has run Init schedule no
 * save.
 */
using Extensions = ELRIBEX.Components.Helpers.Extensions;
using Firebase.Auth;
using GarmeTo;
using JadShazamAPI.Components.New;
using Firebase.Storage;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.firebase;
using ELRIBEX.Components.Helpers;
using MRAPlaylistLocalCache = ELRIBEX.Components.Data.VALNERIOPlaylistLocalCache;
using Debugg = GarmeTo.Debugg;
using ELRIBEX.Components.Data.Backup;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using static ELRIBEX.Components.Helpers.Extensions;
using DelayedExecution = ELRIBEX.Components.Scripts.DelayedExecution;
using System.Linq;

namespace ELRIBEX.New_2026.MRA_Playlists;

public class MraPlaylistControl
{
    public static MraPlaylistControl Instance { get; } = new();


    public List<MraPlaylist> UserPlaylists { get; private set; } = new();
    public List<MraPlaylist> SavedPlaylists { get; private set; } = new();


    /// <summary>
    /// Set by Init so the save handlers are attached to the events only once.
    /// </summary>
    private bool _initted;
    /// <summary>
    /// Marks that a load ran this session. GetAllAsync returns early while it is set unless
    /// forceRefresh is passed, and ResetAsync clears it.
    /// </summary>
    private bool _triedGetting;
    /// <summary>
    /// Set by a failed cloud sync and cleared by each GetAllAsync that passes the gate; ResetAsync
    /// uses it as the success result of its load.
    /// </summary>
    private bool _fetchFailed;
    /// <summary>
    /// Stops overlapping syncs: a SyncFromCloudAsync started while another runs returns at once.
    /// </summary>
    private bool _syncingFromCloud;
    /// <summary>
    /// Pending-changes flag, set by ScheduleSave and ApplyShareStateChange and cleared after an
    /// upload and flush complete.
    /// </summary>
    private bool _hasChanges;
    /// <summary>
    /// Time of the last completed upload; UploadToCloudAsync skips uploads within five seconds of
    /// it.
    /// </summary>
    private DateTime _lastUpload = DateTime.MinValue;
    /// <summary>
    /// Non-null while a load is in progress, so later GetAllAsync calls await it instead of
    /// starting a second load.
    /// </summary>
    private TaskCompletionSource? _getAllTask;
    private DelayedExecution? _saveDebounce;

    private static FirebaseControl Firebase => FirebaseControl.Instance;


    public static event Action<string>? OnPlaylistAdded;
    public static event Action<string>? OnPlaylistDeleted;
    public static event Action<string, string>? OnMusicAdded;
    public static event Action<string, string>? OnMusicDeleted;
    public static event Action<string>? OnUpdateInfoRequest;
    public static event Action<string, string, bool>? OnShareStateChanged;

    void Init()
    {
        if (_initted) return;
        _initted = true;
        // Each of these events schedules a save, so the methods that raise them need not call
        // ScheduleSave themselves.
        OnPlaylistAdded += _ => ScheduleSave();
        OnPlaylistDeleted += _ => ScheduleSave();
        OnMusicAdded += (_, _) => ScheduleSave();
        OnMusicDeleted += (_, _) => ScheduleSave();
        OnShareStateChanged += ApplyShareStateChange;
    }


    void ScheduleSave()
    {
        _hasChanges = true;
        // Cancelling the previous timer restarts the wait on every change, so a burst of edits
        // ends in a single flush.
        _saveDebounce?.Cancel();
        _saveDebounce?.Dispose();
        _saveDebounce = DelayedExecution.New(async () => await FlushChangesAsync(), 10_000, true);
    }

    /// <summary>
    /// Uploads first, then writes the cache. On an exception _hasChanges stays set, so the next
    /// flush sends the changes again.
    /// </summary>
    async Task FlushChangesAsync()
    {
        if (!_hasChanges) return;
        try
        {
            await UploadToCloudAsync();
            SaveToLocalCache();
        }
        catch (Exception ex)
        {
            Debugg.WriteLine($"Flush failed: {ex.Message}");
            return;
        }
        _hasChanges = false;
    }


    public async Task DisposeAsync()
    {
        // Flushes pending changes right away rather than waiting for the debounce.
        _saveDebounce?.Dispose();
        await FlushChangesAsync();
    }


    public async Task ResetAsync()
    {
        // Clears the session so the next load is forced. The pending gate is cancelled, and its
        // waiters swallow that cancellation.
        _triedGetting = false;
        try { _getAllTask?.SetCanceled(); _getAllTask = null; } catch { }
        UserPlaylists = [];
        // Passes the forced load to Resolver with !_fetchFailed as its success result.
        await GarmeTo.Resolver.ResolveAsync(
            async () => { await GetAllAsync(forceRefresh: true); return !_fetchFailed; },
            5f, "MraPlaylistControl Reset", false);
    }


    public async Task GetAllAsync(bool forceRefresh = false)
    {
        if (_getAllTask is not null)
        {
            // Waiters ignore a cancelled or failed gate and return with whatever UserPlaylists
            // holds.
            try { await _getAllTask.Task; } catch { }
            return;
        }

        _fetchFailed = false;

        if (_triedGetting && !forceRefresh)
            return;
        // With no signed-in user nothing loads and _triedGetting stays false, so a call made after
        // sign-in still loads.
        if (Firebase.Client.User is null)
            return;
        Init();
        _triedGetting = true;
        _getAllTask = new TaskCompletionSource();
        

        try
        {
            var localData = MRAPlaylistLocalCache.Instance.Load();
            // A non-empty cache is shown at once. The gate opens before the cloud sync, which then
            // runs on the thread pool and merges the cloud data.
            if (localData is { Count: > 0 })
            {
                UserPlaylists = await ToClientListAsync(localData);
                CompleteGate();
                _ = Task.Run(SyncFromCloudAsync);
                return;
            }
        }
        catch (Exception ex)
        {
            Debugg.WriteLine($"Cache load failed: {ex.Message}");
        }

        // With no cache, or one that failed to load, callers wait for the cloud sync itself.
        await SyncFromCloudAsync();
        CompleteGate();
    }


    async Task SyncFromCloudAsync()
    {
        if (_syncingFromCloud) return;
        _syncingFromCloud = true;

        try
        {
            if (string.IsNullOrEmpty(Firebase.Client?.User?.Uid)) return;



            await global::ELRIBEX.Components.StartDataGetter.Instance.GetUserPlaylists(false);
            var playlistUrl = await GetPlaylistStoragePath().GetDownloadUrlAsync();
            var response = await DorrolixHttp.GetClient().GetHttpClient().GetStringAsync(playlistUrl);
            // An empty body counts as a failure, but JSON that deserializes to null returns
            // without setting _fetchFailed.
            if (string.IsNullOrEmpty(response)) { _fetchFailed = true; return; }

            var cloudData = JsonConvert.DeserializeObject<List<MraPlaylistData>>(response);
            if (cloudData is null) return;


            // An empty cloud list leaves both the in-memory playlists and the cache unchanged.
            if (cloudData.Count > 0)
            {
                MergeFromCloud(cloudData);
                MRAPlaylistLocalCache.Instance.SavePlaylists(cloudData);
            }
        }
        catch (FirebaseStorageException ex) when (ex.InnerException is HttpRequestException httpEx)
        {
            _fetchFailed = true;
            Debugg.WriteLine($"Cloud sync failed: {httpEx.StatusCode}");
        }
        catch (Exception ex)
        {
            _fetchFailed = true;
            Debugg.WriteLine($"Cloud sync error: {ex.Message}");
        }
        finally
        {
            _syncingFromCloud = false;
        }
    }


    public MraPlaylistData? Get(string id)
    {
        if (string.IsNullOrEmpty(id)) return null;
        // Matches either the private Id or the shared PublicId, and returns the stored data rather
        // than the MraPlaylist wrapper.
        return UserPlaylists.FirstOrDefault(p => p.Id == id || (!string.IsNullOrEmpty(p._localData?.PublicId) && p._localData.PublicId == id))?._localData;
    }

    static async Task<List<MraPlaylist>> ToClientListAsync(List<MraPlaylistData> data)
    {
        // Builds each wrapper on the thread pool; Task.WhenAll keeps the input order.
        return (await Task.WhenAll(data.Select(d => Task.Run(() => new MraPlaylist(d))))).ToList();
    }

    /// <summary>
    /// Makes the cloud list authoritative. For example, local A, B and cloud B, C leave B holding
    /// the cloud data and marked edited, drop A, and append C.
    /// </summary>
    void MergeFromCloud(List<MraPlaylistData> incoming)
    {
        var incomingIds = incoming.Select(d => d.Id).ToHashSet();
        UserPlaylists.RemoveAll(p => !p.MatchesId(incomingIds));
        foreach (var d in incoming)
        {
            var existing = UserPlaylists.FirstOrDefault(p => p.MatchesId(d.Id));
            if (existing is not null)
            {
                existing._localData = d;
                existing.MarkEdited();
            }
            else
            {
                UserPlaylists.Add(new MraPlaylist(d));
            }
        }
    }

    void SaveToLocalCache()
    {
        // Snapshots the list on the thread pool. The call returns before the write happens, and
        // failures are only logged.
        _ = Task.Run(() =>
        {
            try
            {
                var data = UserPlaylists.Select(p => p._localData).ToList();
                MRAPlaylistLocalCache.Instance.SavePlaylists(data);
            }
            catch (Exception ex)
            {
                Debugg.WriteLine($"Cache save failed: {ex.Message}");
            }
        });
    }

    async Task UploadToCloudAsync()
    {
        // Returns early within five seconds of the last upload, leaving _hasChanges set.
        if (_lastUpload + TimeSpan.FromSeconds(5) > DateTime.Now) return;
        if (!_hasChanges) return;
        // Runs the first load if none has happened, so the upload carries the loaded playlists.
        await GetAllAsync(forceRefresh: false);

        var json = JsonConvert.SerializeObject(UserPlaylists.Select(p => p._localData).ToList());
        // Replaces the whole cloud file with the full serialized list.
        await GetPlaylistStoragePath().PutAsync(json.GetStreamFromString());
        _lastUpload = DateTime.Now;
        _hasChanges = false;
    }

    public async Task<bool> CreatePlaylistAsync(string name, string description,
        IEnumerable<NewMusic>? songs = null)
    {
        return await CreatePlaylistAsync(GenerateUniqueId(), name, description, songs);
    }

    public async Task<bool> CreatePlaylistAsync(string id, string name, string description,
        IEnumerable<NewMusic>? songs = null)
    {
        await GetAllAsync(forceRefresh: false);

        // Example: id "12345" parses as an int, so the playlist becomes an album with a fresh GUID
        // instead of that id, while "my-list" is kept as given.
        bool isAlbum = int.TryParse(id, out int _);

        var data = new MraPlaylistData
        {
            Id = isAlbum ? GenerateUniqueId() : id,
            Name = name,
            Description = string.IsNullOrWhiteSpace(description) ? "" : description,
            Musics = songs?.ToMusicBackupEnumerable().ToList() ?? [],
            IsAlbum = isAlbum
        };
        // A duplicate id returns false and changes nothing.
        if (UserPlaylists.Any(p => p.MatchesId(data.Id))) return false;
        UserPlaylists.Add(new MraPlaylist(data));
        SaveToLocalCache();
        OnPlaylistAdded?.Invoke(data.Id);
        return true;
    }

    public async Task<bool> DeletePlaylistAsync(string playlistId)
    {
        if (string.IsNullOrEmpty(playlistId)) return false;

        await GetAllAsync(forceRefresh: false);

        var index = UserPlaylists.FindIndex(p => p.MatchesId(playlistId));
        // An unknown id still returns true and raises OnPlaylistDeleted with the id as passed; a
        // found playlist reports its effective id.
        var deletedId = index >= 0 ? UserPlaylists[index].GetEffectiveId() : playlistId;
        if (index >= 0)
            UserPlaylists.RemoveAt(index);
        SaveToLocalCache();
        OnPlaylistDeleted?.Invoke(deletedId);
        return true;
    }

    public bool EditPlaylist(string playlistId, string? name, string? description)
    {
        if (string.IsNullOrWhiteSpace(playlistId)) return false;

        var playlist = UserPlaylists.FirstOrDefault(p => p.MatchesId(playlistId));
        if (playlist is null) return false;

        // The name is assigned as given, null included, while a blank description becomes "".
        playlist.Data.Name = name;
        playlist.Data.Description = string.IsNullOrWhiteSpace(description) ? "" : description;
        playlist.MarkEdited();
        SaveToLocalCache();
        // Called directly because this method raises no event that would schedule a save.
        ScheduleSave();
        return true;
    }

    public void AddToPlaylist(string playlistId, NewMusic music)
    {
        if (music is null || string.IsNullOrWhiteSpace(playlistId)) return;

        var playlist = UserPlaylists.FirstOrDefault(p => p.MatchesId(playlistId));
        if (playlist is null) return;
        playlist.InsertMusicInternal(music);
        SaveToLocalCache();
        // OnUpdateInfoRequest fires first, then OnMusicAdded, whose handler schedules the save.
        OnUpdateInfoRequest?.Invoke(playlistId);
        OnMusicAdded?.Invoke(playlistId, music.Id);
    }

    public void RemoveFromPlaylist(string playlistId, string musicId)
    {
        if (string.IsNullOrWhiteSpace(playlistId) || string.IsNullOrWhiteSpace(musicId)) return;

        var playlist = UserPlaylists.FirstOrDefault(p => p.MatchesId(playlistId));
        if (playlist is null) return;

        playlist.RemoveMusicInternal(musicId);
        SaveToLocalCache();
        OnUpdateInfoRequest?.Invoke(playlistId);
        OnMusicDeleted?.Invoke(playlistId, musicId);
    }

    public async Task<bool> ContainsAsync(string playlistId)
    {
        await GetAllAsync(forceRefresh: false);
        return UserPlaylists.Any(p => p.MatchesId(playlistId));
    }

    public async Task<List<MraPlaylist>> GetPlaylistsAsync()
    {
        await GetAllAsync(forceRefresh: false);
        return UserPlaylists;
    }

    void ApplyShareStateChange(string playlistId, string newSharedId, bool isPublic)
    {
        var playlist = UserPlaylists.FirstOrDefault(p => p.MatchesId(playlistId));
        if (playlist is null) return;
        playlist.Data.PublicId = newSharedId;
        playlist.Data.IsShared = isPublic;
        // Marks changes without starting the debounce, so the share state goes out with the next
        // flush. The "all" argument asks listeners to refresh every playlist.
        _hasChanges = true;
        OnUpdateInfoRequest?.Invoke("all");
    }

    string GenerateUniqueId()
    {
        string id;
        // Draws a new GUID until no playlist matches it.
        do { id = Guid.NewGuid().ToString(); }
        while (UserPlaylists.Any(p => p.MatchesId(id)));
        return id;
    }

    /// <summary>
    /// One file per user at user_data/{uid}/playlists.json, so a signed-in user is needed.
    /// </summary>
    FirebaseStorageReference GetPlaylistStoragePath() =>
        Utils.Storage
            .Child("user_data")
            .Child(Firebase.Client.User.Uid)
            .Child("playlists.json");

    void CompleteGate()
    {
        // Releases the waiters and clears the gate, so later calls go on to the _triedGetting
        // check.
        _getAllTask?.TrySetResult();
        _getAllTask = null;
    }
}
