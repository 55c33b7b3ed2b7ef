using Firebase.Storage;
using HugeIconsWPF;
using Lepo.i18n;
using System.Net;
using System.Net.Http;
using Wpf.Ui.Controls;

namespace ELRIBEX.Components.firebase
{
    /// <summary>
    /// Tells the user, in the main window's snack bar, why a cloud storage call failed.
    /// </summary>
    public static class FirebaseErrors
    {
        public static void ShowError(FirebaseStorageException ex)
        {
            GarmeTo.Debugg.WriteLine("Firebase storage error: " + ex.Message);
            MainWindowNew.Instance?.ShowSnackBar(Translator.String(GetMessageKey(ex)), Translator.String("firebase.error.title"),
                HugeIconSymbol.CloudAlertIcon, 5000, ControlAppearance.Danger);
        }

        /// <summary>
        /// Not signed in (no token, 401/403), nothing stored at that place (404), or anything else.
        /// </summary>
        internal static string GetMessageKey(FirebaseStorageException ex) => (ex.InnerException as HttpRequestException)?.StatusCode switch
        {
            HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden => "firebase.error.signin",
            HttpStatusCode.NotFound => "firebase.error.notfound",
            _ => "firebase.error.other",
        };
    }
}
