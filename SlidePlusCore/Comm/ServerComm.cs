using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SlidePlusCore.Login;
using SlidePlusCore.Properties;

namespace SlidePlusCore.Comm
{
    /// <summary>
    /// Talks to the account server at Settings.AccountServer: every call posts form values and
    /// reads a JSON answer, {"result": …} for a yes or no, the account itself, or {"error": code}.
    /// </summary>
    public static class ServerComm
    {
        public const string CycleSubscription = "cycle";
        public const string ReactivateSubscription = "reactivate";
        public const string ChangeBillingCycleDate = "changeBillingCycleDate";
        public const string RequestCancellationDate = "requestCancellationDate";

        /// <summary>
        /// Raised after RefreshAccountDetails has stored the account anew.
        /// </summary>
        public static event Action ReloadAccount;

        /// <summary>
        /// Throws WebException when the server can't be reached.
        /// </summary>
        private static JObject Post(string path, params string[] pairs)
        {
            var values = new NameValueCollection();
            for (var i = 0; i < pairs.Length; i += 2)
                values.Add(pairs[i], pairs[i + 1] ?? "");
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return JObject.Parse(Encoding.UTF8.GetString(client.UploadValues(Settings.Default.AccountServer + path, "POST", values)));
        }

        private static bool Ask(string path, params string[] pairs)
        {
            try
            {
                return (bool?)Post(path, pairs)["result"] == true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        private static UserAccount AccountFrom(JObject answer)
        {
            return answer["error"] != null ? null : answer.ToObject<UserAccount>();
        }

        private static byte[] Image(string path, string email)
        {
            try
            {
                var image = (string)Post(path, "email", email)["image"];
                return image == null ? new byte[0] : Convert.FromBase64String(image);
            }
            catch (WebException)
            {
                return new byte[0];
            }
        }

        public static Task<bool> AccountExists(string email) => Task.Run(() => Ask("/account/exists", "email", email));

        /// <summary>
        /// Mails a new verification code; type is "account-initial", "account-resend" or "password".
        /// </summary>
        public static bool SendCode(string email, string type, string name, string lastname, string organization, string country, string sector) =>
            Ask("/code/send", "email", email, "type", type, "name", name, "lastname", lastname,
                "organization", organization, "country", country, "sector", sector);

        public static bool VerifyCode(string email, string code) => Ask("/code/verify", "email", email, "code", code);

        public static bool MakeAccount(string email, string name, string lastname, string country, string organization, string password, string sector) =>
            Ask("/account/create", "email", email, "name", name, "lastname", lastname, "country", country,
                "organization", organization, "password", password, "sector", sector);

        /// <summary>
        /// Gives null for a wrong email or password, and throws WebException when the server can't
        /// be reached.
        /// </summary>
        public static Task<UserAccount> LoginAsync(string email, string password, string appId, string buildNumber) =>
            Task.Run(() => AccountFrom(Post("/login", "email", email, "password", password, "appId", appId, "build", buildNumber)));

        public static Task<UserAccount> GetAccountAsync(string email, string password) =>
            LoginAsync(email, password, Settings.Default.AppId, SystemStatus.BuildNumber);

        public static UserAccount GetAccount(string email) => AccountFrom(Post("/account", "email", email));

        public static bool PasswordReset(string email, string password) => Ask("/password/reset", "email", email, "password", password);

        /// <summary>
        /// Gives null when the account is not found or the server can't be reached.
        /// </summary>
        public static Task<UserAccount> EditProfile(string email, string name, string lastname, string organization, string country, string sector) =>
            Task.Run(() =>
            {
                try
                {
                    return AccountFrom(Post("/account/edit", "email", email, "name", name, "lastname", lastname,
                        "organization", organization, "country", country, "sector", sector));
                }
                catch (WebException)
                {
                    return null;
                }
            });

        /// <summary>
        /// An empty array when there is no picture or no server.
        /// </summary>
        public static Task<byte[]> GetAvatar(string email) => Task.Run(() => Image("/avatar", email));

        public static Task<byte[]> GetAvatarOriginal(string email) => Task.Run(() => Image("/avatar/original", email));

        public static bool UploadAvatar(string path, string email) =>
            Ask("/avatar/upload", "email", email, "image", Convert.ToBase64String(File.ReadAllBytes(path)));

        public static bool UploadAvatarOriginal(string path, string email) =>
            Ask("/avatar/original/upload", "email", email, "image", Convert.ToBase64String(File.ReadAllBytes(path)));

        public static async void RefreshAccountDetails()
        {
            await LoginManager.RefreshAccountInfo();
            ReloadAccount?.Invoke();
        }

        public static bool IsConnectedToInternet() => NetworkInterface.GetIsNetworkAvailable();

        public static void OpenSubscriptionPage()
        {
            Process.Start(Settings.Default.AccountServer + "/subscribe?email=" + Uri.EscapeDataString(AccountData.LogInEmail));
        }

        /// <summary>
        /// On refusal, error holds the server's code, such as "key-not-found".
        /// </summary>
        public static bool ActivateKey(string email, string key, out string error)
        {
            try
            {
                error = (string)Post("/key/activate", "email", email, "key", key)["error"];
            }
            catch (WebException e)
            {
                error = e.Message;
            }
            return error == null;
        }

        /// <summary>
        /// True when a cancellation has already been requested.
        /// </summary>
        public static Task<bool> GetCancellationStatus(string email) => Task.Run(() => Ask("/subscription/cancellation", "email", email));

        public static bool RequestCancellation(string email, string reason) => Ask("/subscription/cancel", "email", email, "reason", reason);

        /// <summary>
        /// action is CycleSubscription, with the new billing period, or ReactivateSubscription.
        /// </summary>
        public static bool UpdateSubscription(string action, string subscriptionId, string billingPeriod) =>
            Ask("/subscription/update", "action", action, "subscriptionId", subscriptionId, "billingPeriod", billingPeriod);

        /// <summary>
        /// field is ChangeBillingCycleDate or RequestCancellationDate.
        /// </summary>
        public static bool UpdateDate(string email, string field, DateTime date) =>
            Ask("/account/date", "email", email, "field", field, "date", date.ToString("o"));

        public static bool SendMessage(string email, string subject, string body, string attachment) =>
            Ask("/message", "email", email, "subject", subject, "body", body, "attachment", attachment);

        public static bool DisableWelcomeDialog(string email) => Ask("/welcome/disable", "email", email);
    }
}
