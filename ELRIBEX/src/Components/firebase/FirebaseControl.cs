/*
 * Holds the app's Firebase authentication client, set up for email and Google sign-in, and turns
 * its auth events into app-wide actions. The instance is created lazily through Instance or
 * replaced by ReloadControlInstance. Other code listens through the static AuthStateChanged event
 * or waits once with WaitForFirstAuthAsync. When the uid really changes, start data is refreshed,
 * and playlists are reset on sign-in or the supporter cache is cleared on sign-out.
 */
using Firebase.Auth;
using Firebase.Auth.Providers;
using Firebase.Auth.Repository;
using Firebase.Storage;
using ELRIBEX.Components.Data;
using ELRIBEX.New_2026.MRA_Playlists;
using ELRIBEX.New_2026.Supporters;
using System;
using System.Threading.Tasks;

namespace ELRIBEX.Components.firebase
{
    public class FirebaseControl
    {
        /// <summary>
        /// Being static, this completes once per process, on the first auth event from any
        /// instance. Asynchronous continuations keep awaiting code from running inside the event
        /// handler.
        /// </summary>
        private static readonly TaskCompletionSource<UserEventArgs> _firstAuthTcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public const string ApiKey = "YOUR_FIREBASE_API_KEY";
        public const string AuthDomain = "app-auth.example";

        private FirebaseAuthClient? _client;
        private static FirebaseControl? p_instance;

        public static Task GetTask() => Task.Run(() => Instance);

        public static string RedirectUri => $"https://{AuthDomain}/__/auth/handler";

        /// <summary>
        /// The constructor also assigns p_instance, so creating a FirebaseControl directly replaces
        /// the shared instance as well.
        /// </summary>
        public static FirebaseControl Instance => p_instance ??= new FirebaseControl();

        public static async Task<string> GetUserIdToken()
        {
            var user = Instance?.Client?.User;
            if (user is null)
                return string.Empty;

            return await user.GetIdTokenAsync();
        }

        public FirebaseAuthClient? Client => _client;
        public FirebaseAuthConfig Config { get; internal set; } = null!;

        public static Task<UserEventArgs> WaitForFirstAuthAsync() => _firstAuthTcs.Task;

        private static event EventHandler<UserEventArgs> authStateChanged;
        public static event EventHandler<UserEventArgs> AuthStateChanged
        {
            add
            {
                authStateChanged += value;
                // A new subscriber is called at once with the current user, which may be null, and
                // then with each later event. The backing event is static, so subscriptions
                // survive ReloadControlInstance.
                value?.Invoke(Instance, new UserEventArgs(Instance!.Client!.User));
            }
            remove
            {
                authStateChanged -= value;
            }
        }

        private bool _isFirstAuthFire = true;
        private string _lastAuthUid = string.Empty;

        public FirebaseControl(bool overrideIsFirst = false)
        {
            p_instance = this;

            if (overrideIsFirst)
            {
                _isFirstAuthFire = false;
                // "_" differs from the empty signed-out uid, so the first event of a reloaded
                // instance counts as a change. For example, signing in as "abc" triggers a full
                // refresh.
                _lastAuthUid = "_";
            }

            Config = new FirebaseAuthConfig
            {
                ApiKey = ApiKey,
                AuthDomain = AuthDomain,
                Providers =
                [
                    new EmailProvider(),
                    new GoogleProvider(),
                ],

                UserRepository = new Data.FirebaseData()
            };

            _client = new FirebaseAuthClient(Config);
            _client.AuthStateChanged += _client_AuthStateChanged;
        }

        public static void ReloadControlInstance()
        {
            p_instance = new FirebaseControl(true);
        }

        private async void _client_AuthStateChanged(object? sender, UserEventArgs e)
        {
            // Waiters and subscribers are notified of every event, including repeats, before the
            // uid filter below.
            _firstAuthTcs.TrySetResult(e);
            authStateChanged?.Invoke(this, e);

            var newUid = e.User?.Uid ?? string.Empty;

            // On a normal start, the first event only records the uid, so starting up does not
            // trigger a refresh.
            if (_isFirstAuthFire)
            {
                _isFirstAuthFire = false;
                _lastAuthUid = newUid;

                return;
            }

            if (newUid == _lastAuthUid)
                return;

            _lastAuthUid = newUid;

            if (e.User is not null)
            {
                var idToken = await Instance.Client!.User.GetIdTokenAsync();
                await StartDataGetter.Instance.HardRefresh();
                await MraPlaylistControl.Instance.ResetAsync();
            }
            else
            {
                // Signing out clears the cached supporter status before the start data refresh.
                SupporterSystem.InvalidateCache();
                await StartDataGetter.Instance.HardRefresh();
            }
        }

        public static bool IsLoggedIn()
        {
            // Anonymous users count as not logged in.
            return Instance is not null && Instance.Client is not null && Instance.Client.User is not null && Instance.Client.User.IsAnonymous == false;
        }
    }
}
