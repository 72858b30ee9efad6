using System;
using System.Security.Cryptography;
using System.Text;

namespace SlidePlusCore.Login
{
    /// <summary>
    /// Encrypts the remembered password for the current user of this machine (DPAPI).
    /// </summary>
    public static class EncryptString
    {
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("SlidePlusCore.LastPassword");

        public static string Encrypt(string text)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), Entropy, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// An empty setting, as before the first sign-in, gives an empty password.
        /// </summary>
        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(text), Entropy, DataProtectionScope.CurrentUser));
        }
    }
}
