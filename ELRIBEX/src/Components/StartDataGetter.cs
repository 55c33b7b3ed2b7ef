/*
 * Keeps one shared snapshot of launch data (update info, user, subscription, dynamic values,
 * messages, language, inbox, playlists), which the server returns as JSON that is deserialized
 * into Root. GetInitialLoad or HardRefresh fetches the whole document. Each Get method then goes
 * through EnsureLoaded, which holds callers until that first load ends and refetches only on a
 * hard refresh or when nothing is loaded. FetchAsync lets one request run at a time, retries
 * FetchFromServer, merges through Apply and notifies Register handlers on the UI thread.
 */
using GarmeTo;
using JadShazamAPI;
using ELRIBEX.Components.Data;
using ELRIBEX.Components.firebase;
using ELRIBEX.Components.Helpers;
using ELRIBEX.Components.Inbox;
using ELRIBEX.Components.MRA_Backend;
using ELRIBEX.Components.Message;
using ELRIBEX.Components.Scripts;
using ELRIBEX.Components.Scripts.UpdateSc;
using ELRIBEX.New_2026.MRA_Playlists;
using ELRIBEX.New_2026.Supporters;
using static ELRIBEX.New_2026.Supporters.SupporterSystem;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TranslationDownloader;

namespace ELRIBEX.Components;

public class StartDataGetter
{
    public static StartDataGetter Instance { get; } = new();

    public Root Data { get; private set; }

    public enum DataType
    {
        All,
        Update,
        DynamicValues,
        UserInfo,
        Subscription,
        Playlist,
        Messages,
        Language,
        Inbox
    }

    private event EventHandler<(DataType Type, Root Data)> OnDataReceived;

    /// <summary>
    /// Per-type merge steps used by Apply: each copies one section from a freshly parsed Root into
    /// Data and leaves the other sections as they were.
    /// </summary>
    private readonly Dictionary<DataType, Action<Root, Root>> _applyHandlers;

    /// <summary>
    /// Completed when the first Initialize finishes, whether or not it loaded anything;
    /// EnsureLoaded waits on it so early callers don't start their own fetch.
    /// </summary>
    private readonly TaskCompletionSource _initialLoad = new();
    private StartDataGetter() => _applyHandlers = new()
        {
            [DataType.Update] = static (dst, src) => dst.update = src.update,
            [DataType.UserInfo] = static (dst, src) => dst.user = src.user,
            [DataType.DynamicValues] = static (dst, src) => dst.dynamicValues = src.dynamicValues,
            [DataType.Subscription] = static (dst, src) =>
            {
                // A Subscription fetch also overwrites user with the reply's user, even when that
                // section is null in the reply.
                dst.subscription = src.subscription;
                dst.user = src.user;
            },
            [DataType.Messages] = static (dst, src) => dst.messages = src.messages,
            [DataType.Language] = static (dst, src) => dst.language = src.language,
            [DataType.Inbox] = static (dst, src) => dst.inbox = src.inbox,
            [DataType.Playlist] = static (dst, src) => dst.playlists = src.playlists,
            [DataType.All] = static (dst, src) => { /* Full Apply */ }
        };
    public class Root
    {
        public UpdateData update;
        public PlaylistWrapper playlists;
        public UserInfo user;
        public UserSupporterInfo subscription;
        public Dictionary<string, string> dynamicValues;
        public List<Message.Message> messages;
        public LanguageJson language;
        public InboxManager.InboxWrapper inbox;
    }
    public class PlaylistWrapper { public List<MraPlaylistData> userPlaylists; }

    public class UserInfo
    {
        public string name;
        public string uid, picture, email;
        public AiUsage aiUsage;
    }

    internal async Task GetInitialLoad()
    {
        await Initialize();
    }


    internal async Task HardRefresh()
    {
        await Initialize(true);
    }


    /// <summary>
    /// Always fetches All as a hard refresh, so each call asks the server again; failures are
    /// swallowed, and TrySetResult in finally releases waiters without throwing on a second call.
    /// </summary>
    private async Task Initialize(bool isHardRefresh = false)
    {
        try
        {
            await FetchAsync(DataType.All, true);
        }
        catch { }
        finally
        {
            _initialLoad.TrySetResult();
        }
    }

    /// <summary>
    /// The handler fires when a fetch of its own type or of All completes; if Data is already set
    /// it is also called at once on the caller's thread, so late registrants still get the current
    /// snapshot.
    /// </summary>
    public void Register(DataType type, EventHandler<Root> handler)
    {
        OnDataReceived += (_, args) =>
        {
            if (args.Type == DataType.All || args.Type == type)
                handler(this, args.Data);
        };

        if (Data != null)
        {
            handler(this, Data);
        }
    }

    /// <summary>
    /// While the initial load runs, callers wait for it and return even if they asked for a hard
    /// refresh; after it, a fetch happens only on hard refresh or while Data is still null.
    /// </summary>
    private async Task EnsureLoaded(DataType type, bool hardRefresh)
    {
        if (!_initialLoad.Task.IsCompleted)
        {
            await _initialLoad.Task;
            return;
        }

        if (hardRefresh || Data == null)
        {
            await FetchAsync(type, hardRefresh);
        }
    }

    TaskCompletionSource? _currentFetch;

    internal const int MaxAttempts = 5;
    internal static TimeSpan RetryDelay { get; set; } = TimeSpan.FromSeconds(5);

    static int _snackbarCount = 0;
    private async Task FetchAsync(DataType type, bool hardRefresh)
    {
        if (!hardRefresh && Data != null) return;

        if (_currentFetch != null)
        {
            await _currentFetch.Task;
            return;
        }

        _currentFetch = new();

        try
        {
            if (!hardRefresh && Data != null) return;

            // Up to MaxAttempts tries, RetryDelay apart (GarmeTo.Resolver would retry forever while
            // offline and hold every waiting caller). The event is raised on the UI thread even when
            // all attempts fail, then with an empty Root when nothing was ever loaded.
            for (int attempt = 1; !await FetchFromServer(type) && attempt < MaxAttempts; attempt++)
                await Task.Delay(RetryDelay);

            // With MaxAttempts at 5 and the default delay, a fetch that keeps failing calls the
            // server 5 times with 4 waits between them, about 20 seconds plus request time; Data
            // then stays null, so the next Get call tries the network again.
            var data = Data ?? new Root();
            App.RunOnUIAction(() =>
                     OnDataReceived?.Invoke(this, (type, data)));
        }
        finally
        {
            _currentFetch?.TrySetResult();
            _currentFetch = null;
        }
    }

    private async Task<bool> FetchFromServer(DataType type)
    {
        var lang = Settings.Instance?.Language ?? "en";

        var currentLanguageCode = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        var resp = await (await GarmeTo.DorrolixHttp
                .GET(ServerLinksNew.LaunchData(type, lang, currentLanguageCode))
                .AttachMRAAuth())
                .SendAsync();

        if (((GarmeTo.DorrolixHttpResponseMessage)resp).IsInternetError)
        {
            // The counter is shared by all fetches: a first failing fetch shows the notice on its
            // 1st attempt (count 0), and a second failing fetch shows it on its 4th attempt (count
            // 8).
            if (_snackbarCount++ % 8 == 0)
            {
                App.RunOnUIAction(() =>
                {
                    MainWindow.Instance.ShowCheckInternetConnection();
                });
            }
            return false;

        }
        var json = await resp.ReadAsync();

        // An empty body, a null parse or a parse exception all return false so the loop retries;
        // true comes only after Apply has merged the data.
        if (string.IsNullOrWhiteSpace(json))
            return false;

        try
        {
            var parsed = JsonConvert.DeserializeObject<Root>(json);

            if (parsed == null)
            {
                return false;
            }

            Apply(type, parsed ?? new Root());
            return true;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    void Apply(DataType type, Root parsed)
    {
        // Gives the per-type handlers a target to write into; for All this new instance is dropped
        // because the parsed Root replaces Data outright.
        Data ??= new();

        if (type == DataType.All)
        {
            Data = parsed;
            return;
        }

        if (_applyHandlers.TryGetValue(type, out var apply))
            apply(Data, parsed);
    }

    public async Task<UpdateData> GetUpdate(bool hardRefresh = false)
    {
        await EnsureLoaded(DataType.Update, hardRefresh);
        return Data?.update;
    }

    public async Task<UserInfo> GetUserInfo(bool hardRefresh = false)
    {
        // A logged-in user with no cached user info forces a round trip, since a soft request
        // would otherwise return the cached null once any data exists.
        if (Data?.user is null && FirebaseControl.IsLoggedIn())
        {
            hardRefresh = true;
        }
        await EnsureLoaded(DataType.UserInfo, hardRefresh);
        return Data?.user;
    }

    public async Task<UserSupporterInfo> GetSupporterInfo(bool hardRefresh = false)
    {
        if (Data?.subscription is null && FirebaseControl.IsLoggedIn())
        {
            hardRefresh = true;
        }
        await EnsureLoaded(DataType.Subscription, hardRefresh);
        return Data?.subscription;
    }

    public async Task<LanguageJson> GetLanguage(bool hardRefresh = false)
    {
        await EnsureLoaded(DataType.Language, hardRefresh);
        return Data?.language;
    }

    public async Task<List<Message.Message>> GetMessages(bool hardRefresh = false)
    {
        await EnsureLoaded(DataType.Messages, hardRefresh);
        return Data?.messages;
    }

    public async Task<Dictionary<string, string>> GetDynamicValues(bool hardRefresh = false)
    {
        await EnsureLoaded(DataType.DynamicValues, hardRefresh);
        return Data?.dynamicValues;
    }

    public async Task<InboxManager.InboxWrapper> GetInbox(bool hardRefresh = false)
    {
        await EnsureLoaded(DataType.Inbox, hardRefresh);
        return Data?.inbox;
    }

    public async Task<List<MraPlaylistData>> GetUserPlaylists(bool hardRefresh = false)
    {
        await EnsureLoaded(DataType.Playlist, hardRefresh);
        return Data?.playlists?.userPlaylists;
    }
}
