// Stand-in for Firebase Auth: the signed-in user is the one the app's IUserRepository holds; no network.
using Firebase.Auth.Providers;
using Firebase.Auth.Repository;

namespace Firebase.Auth.Providers
{
    public abstract class FirebaseAuthProvider { }

    public class EmailProvider : FirebaseAuthProvider { }

    public class GoogleProvider : FirebaseAuthProvider { }
}

namespace Firebase.Auth.Repository
{
    /// <summary>Where the client keeps the signed-in account between runs.</summary>
    public interface IUserRepository
    {
        bool UserExists();
        (UserInfo, FirebaseCredential) ReadUser();
        void SaveUser(User user);
        void DeleteUser();
    }
}

namespace Firebase.Auth
{
    public class FirebaseAuthConfig
    {
        public string ApiKey { get; set; }
        public string AuthDomain { get; set; }
        public FirebaseAuthProvider[] Providers { get; set; }
        public IUserRepository UserRepository { get; set; }
    }

    public class UserInfo
    {
        public string Uid { get; set; }
        public bool IsAnonymous { get; set; }
    }

    public class FirebaseCredential
    {
        public string IdToken { get; set; }
    }

    public class User
    {
        public User(UserInfo info, FirebaseCredential credential)
        {
            Info = info;
            Credential = credential;
        }

        public UserInfo Info { get; }
        public FirebaseCredential Credential { get; }
        public string Uid => Info.Uid;
        public bool IsAnonymous => Info.IsAnonymous;

        /// <summary>The stored credential's token; empty when the credential holds none.</summary>
        public Task<string> GetIdTokenAsync() => Task.FromResult(Credential?.IdToken ?? string.Empty);
    }

    public class UserEventArgs : EventArgs
    {
        public UserEventArgs(User user) => User = user;
        public User User { get; }
    }

    /// <summary>
    /// Reads the account from the repository once at construction; a user exists only when the
    /// repository holds one with a uid.
    /// </summary>
    public class FirebaseAuthClient
    {
        public FirebaseAuthClient(FirebaseAuthConfig config)
        {
            var repository = config?.UserRepository;
            if (repository is null || !repository.UserExists())
                return;

            var (info, credential) = repository.ReadUser();
            if (!string.IsNullOrEmpty(info?.Uid))
                User = new User(info, credential);
        }

        public User User { get; }

        /// <summary>
        /// A new subscriber is told the current user at once; nothing signs in or out here, so
        /// there is no later event to keep subscribers for.
        /// </summary>
        public event EventHandler<UserEventArgs> AuthStateChanged
        {
            add => value?.Invoke(this, new UserEventArgs(User));
            remove { }
        }
    }
}
