using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SlidePlusCore.Comm;
using SlidePlusCore.Properties;

namespace SlidePlusCore.Login
{
    /// <summary>
    /// Keeps accounts on this machine for offline use: each account as JSON, a salted hash of its
    /// password, and its avatar picture.
    /// </summary>
    public static class LoginManager
    {
        private static readonly string Folder =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SlidePlusCore", "Accounts");

        private static string FileFor(string email, string extension)
        {
            Directory.CreateDirectory(Folder);
            // Named by the lower-cased email, so addresses differing only in case share files. A
            // null email throws.
            return Path.Combine(Folder, email.ToLowerInvariant() + extension);
        }

        private static string Hash(byte[] salt, string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(salt.Concat(Encoding.UTF8.GetBytes(password)).ToArray()));
        }

        public static void SaveLogin(string email, string password)
        {
            // A fresh 16-byte salt for every save, so the same password gives a different file
            // each time; the old file is overwritten.
            var salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            // Stored as "salt:hash". Base64 never contains ':', so Split gives exactly two parts.
            File.WriteAllText(FileFor(email, ".login"), Convert.ToBase64String(salt) + ":" + Hash(salt, password));
        }

        /// <summary>
        /// Accepts only the password of the last online sign-in of a stored account, and makes that
        /// account current.
        /// </summary>
        public static bool LoginOffline(string email, string password)
        {
            var login = FileFor(email, ".login");
            var account = GetUserAccount(email);
            // Both files are needed, so an account never signed in online on this machine cannot
            // sign in offline.
            if (!File.Exists(login) || account == null) return false;
            var parts = File.ReadAllText(login).Split(':');
            if (Hash(Convert.FromBase64String(parts[0]), password) != parts[1]) return false;
            AccountData.LogInEmail = email;
            AccountData.CurrentAccount = account;
            return true;
        }

        public static void RecordLastLogin(string email, string password)
        {
            Settings.Default.LastEmail = email;
            // Encrypted for the current Windows user, so another user cannot read it back.
            Settings.Default.LastPassword = EncryptString.Encrypt(password);
            Settings.Default.Save();
            AccountData.LogInEmail = email;
        }

        /// <summary>
        /// Stores the account and makes it current.
        /// </summary>
        public static void SaveUserAccount(string email, UserAccount account)
        {
            File.WriteAllText(FileFor(email, ".json"), JsonConvert.SerializeObject(account));
            AccountData.CurrentAccount = account;
        }

        public static UserAccount GetUserAccount(string email)
        {
            if (string.IsNullOrEmpty(email)) return null;
            var file = FileFor(email, ".json");
            return File.Exists(file) ? JsonConvert.DeserializeObject<UserAccount>(File.ReadAllText(file)) : null;
        }

        public static UserAccount GetCurrentAccount()
        {
            // Falls back to the account stored for the last email when none is current.
            return AccountData.CurrentAccount ?? GetUserAccount(Settings.Default.LastEmail);
        }

        public static void SaveCurrentAccount()
        {
            // Throws when no account is current.
            SaveUserAccount(AccountData.CurrentAccount.email, AccountData.CurrentAccount);
        }

        public static void SaveAvatar(UserAccount account)
        {
            // Blocks until the download ends; an empty result leaves any existing picture file in
            // place.
            var image = ServerComm.GetAvatar(account.email).Result;
            if (image.Length > 0) File.WriteAllBytes(GetAvatarImagePath(account), image);
        }

        public static string GetAvatarImagePath(UserAccount account)
        {
            return FileFor(account.email, ".png");
        }

        /// <summary>
        /// Fetches the current account from the server and stores it; null when there is no account
        /// or no server.
        /// </summary>
        public static Task<UserAccount> RefreshAccountInfo()
        {
            return Task.Run(() =>
            {
                var email = GetCurrentAccount()?.email;
                if (string.IsNullOrEmpty(email)) return null;
                try
                {
                    var account = ServerComm.GetAccount(email);
                    // Only a found account replaces the stored copy; on null the old copy stays.
                    if (account != null) SaveUserAccount(email, account);
                    return account;
                }
                catch (WebException)
                {
                    return null;
                }
            });
        }

        public static void LogOut()
        {
            // LastEmail is kept, and the stored account files stay for offline sign-in.
            Settings.Default.IsLoggedIn = false;
            Settings.Default.LastPassword = "";
            Settings.Default.Save();
            AccountData.CurrentAccount = null;
            AccountData.LogInEmail = "";
        }
    }
}
