using GarmeTo;
using System;
using System.Threading.Tasks;

namespace ELRIBEX.Components.MRA_Backend
{
    /// <summary>Request helpers of the MRA client: <c>url.GET()</c> and the Firebase sign-in on a request.</summary>
    public static partial class MRAHttpExtensions
    {
        public static DorrolixHttpRequestMessage GET(this string url) => DorrolixHttp.GET(url);

        /// <summary>The signed-in user's Firebase id token, "" when signed out (FirebaseControl.GetUserIdToken).</summary>
        public static Func<Task<string>> IdTokenProvider { get; set; } = DefaultIdTokenProvider();

        private static Func<Task<string>> DefaultIdTokenProvider()
        {
            Func<Task<string>> provider = () => Task.FromResult(string.Empty);
            UseFirebaseToken(ref provider);
            return provider;
        }

        /// <summary>Points the provider at FirebaseControl (MRAAuth.cs; left out where FirebaseControl is not built, e.g. tests).</summary>
        static partial void UseFirebaseToken(ref Func<Task<string>> provider);

        /// <summary>Adds "Authorization: Bearer &lt;id token&gt;" when a user is signed in; signed out, the request goes as is.</summary>
        public static async Task<DorrolixHttpRequestMessage> AttachMRAAuth(this DorrolixHttpRequestMessage request)
        {
            string token = null;
            try { token = await IdTokenProvider(); }
            catch (Exception e) { Debugg.WriteLine($"[MRA] id token: {e.Message}"); }
            return string.IsNullOrEmpty(token) ? request : request.WithBearerToken(token);
        }
    }
}
