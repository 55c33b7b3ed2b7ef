/*
 * Persists the signed-in Firebase user, its UserInfo and FirebaseCredential wrapped in a UserDal,
 * through the EncryptedFile base at the path from Helpers.Files. It serves that user through the
 * Firebase.Auth IUserRepository members. Whether a user exists, and deleting it, depend only on
 * whether that file is on disk.
 */
using System.IO;
using Firebase.Auth;
using Firebase.Auth.Repository;
using Newtonsoft.Json;

namespace ELRIBEX.Components.Data
{
    public class FirebaseData : EncryptedFile<FirebaseData.UserDal>, IUserRepository
    {
        public class UserDal
        {
            public UserInfo UserInfo { get; set; }
            public FirebaseCredential Credential { get; set; }
            /// <summary>
            /// Marks the empty constructor as the one Newtonsoft.Json uses when rebuilding a
            /// UserDal from the file.
            /// </summary>
            [JsonConstructor]
            public UserDal()
            {

            }
            public UserDal(UserInfo userInfo, FirebaseCredential credential)
            {
                UserInfo = userInfo;
                Credential = credential;
            }
        }
        protected override string GetEncrptionKey()
        {
            return "ENCRYPTION_KEY_PLACEHOLDER";
        }

        protected override string GetSaveFilePath()
        {
            return Helpers.Files.FirebaseUserPath;
        }

        protected override UserDal? GetSaveData()
        {
            return null;
        }
        public void DeleteUser()
        {
            var filePath = GetSaveFilePath();
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        public (UserInfo, FirebaseCredential) ReadUser()
        {
            var dal = Load();
            // A missing or unreadable file yields an empty UserDal, so the caller gets (null,
            // null) instead of an exception.
            dal ??= new UserDal();
            return (dal.UserInfo, dal.Credential);

        }

        public bool UserExists()
        {
            return File.Exists(GetSaveFilePath());
        }

        public void SaveUser(User user)
        {
            Save(new UserDal(user.Info, user.Credential));
        }

        /// <summary>
        /// Each static helper builds a fresh FirebaseData, so it works without a shared instance.
        /// </summary>
        public static void SaveNewUser(UserDal userDal)
        {
            FirebaseData firebaseData = new();
            firebaseData.Save(userDal);
        }

        public static UserDal? LoadUser()
        {
            FirebaseData firebaseData = new();

            return firebaseData.Load();
        }
    }
}
