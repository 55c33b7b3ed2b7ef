using ELRIBEX.Components.firebase;
using System;
using System.Threading.Tasks;

namespace ELRIBEX.Components.MRA_Backend
{
    public static partial class MRAHttpExtensions
    {
        /// <summary>MRA requests carry the signed-in Firebase user's id token.</summary>
        static partial void UseFirebaseToken(ref Func<Task<string>> provider) => provider = FirebaseControl.GetUserIdToken;
    }
}
