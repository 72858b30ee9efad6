// Stand-in for the account server, a sign-in and billing service that is not rebuilt here. It keeps
// accounts in memory and signs in only with the right password; it stands in for the mail too: a
// "mailed" code is printed on its console, and LastCode is the mailbox that a test reads; it refuses
// every product key, and every account stays unpaid unless a test's own call to MarkPaid says otherwise.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public class AccountServer : StubServer
    {
        private static readonly string[] ProfileFields = { "name", "lastname", "organization", "country", "sector" };
        private readonly Dictionary<string, JObject> _accounts = new Dictionary<string, JObject>();
        private readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _codes = new Dictionary<string, string>();
        private readonly HashSet<string> _verified = new HashSet<string>();
        private readonly Dictionary<string, string> _pictures = new Dictionary<string, string>();
        private readonly Random _random = new Random();

        public AccountServer(string url) : base(url)
        {
        }

        public List<NameValueCollection> Messages { get; } = new List<NameValueCollection>();
        public HashSet<string> WelcomeDisabled { get; } = new HashSet<string>();
        public List<NameValueCollection> InstallRecords { get; } = new List<NameValueCollection>();

        public string LastCode(string email)
        {
            lock (this)
                return _codes.TryGetValue(email.ToLowerInvariant(), out var code) ? code : null;
        }

        public void MarkPaid(string email, string plan, string planType, DateTime expiry)
        {
            lock (this)
            {
                var account = _accounts[email.ToLowerInvariant()];
                account["plan"] = plan;
                account["planType"] = planType;
                account["planExpiryDate"] = expiry;
                account["nextBillingDate"] = expiry;
                account["billingPeriod"] = "monthly";
                account["subscriptionId"] = Guid.NewGuid().ToString();
            }
        }

        private static JObject Result(bool result) => new JObject { ["result"] = result };

        private static JObject Error(string code) => new JObject { ["error"] = code };

        protected override void Handle(string path, NameValueCollection values, HttpListenerResponse response)
        {
            var email = (values["email"] ?? "").Trim().ToLowerInvariant();
            _accounts.TryGetValue(email, out var account);
            bool ok;
            JObject answer;
            switch (path)
            {
                case "/account/exists":
                    answer = Result(account != null);
                    break;
                case "/code/send":
                    _codes[email] = _random.Next(100000, 1000000).ToString();
                    Console.WriteLine("code for " + email + ": " + _codes[email]);
                    answer = Result(true);
                    break;
                case "/code/verify":
                    ok = _codes.TryGetValue(email, out var code) && code == (values["code"] ?? "").Trim();
                    if (ok) _verified.Add(email);
                    answer = Result(ok);
                    break;
                case "/account/create":
                    ok = account == null && _verified.Remove(email);
                    if (ok)
                    {
                        account = new JObject { ["email"] = email, ["avatarText"] = true, ["plan"] = "free" };
                        foreach (var field in ProfileFields) account[field] = values[field];
                        _accounts[email] = account;
                        _passwords[email] = values["password"];
                    }
                    answer = Result(ok);
                    break;
                case "/password/reset":
                    ok = account != null && _verified.Remove(email);
                    if (ok) _passwords[email] = values["password"];
                    answer = Result(ok);
                    break;
                case "/login":
                    answer = account != null && _passwords[email] == values["password"] ? account : Error("wrong-login");
                    break;
                case "/account":
                    answer = account ?? Error("account-not-found");
                    break;
                case "/account/edit":
                    if (account != null)
                        foreach (var field in ProfileFields) account[field] = values[field];
                    answer = account ?? Error("account-not-found");
                    break;
                case "/account/date":
                    ok = account != null && (values["field"] == "changeBillingCycleDate" || values["field"] == "requestCancellationDate");
                    if (ok)
                        account[values["field"]] = DateTime.Parse(values["date"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                    answer = Result(ok);
                    break;
                case "/avatar":
                case "/avatar/original":
                    answer = new JObject { ["image"] = _pictures.TryGetValue(path + email, out var picture) ? picture : null };
                    break;
                case "/avatar/upload":
                case "/avatar/original/upload":
                    _pictures[path.Replace("/upload", "") + email] = values["image"];
                    if (account != null && path == "/avatar/upload") account["avatarText"] = false;
                    answer = Result(account != null);
                    break;
                case "/key/activate":
                    answer = Error(account == null ? "account-not-found" : "key-not-found");
                    break;
                case "/subscription/cancellation":
                    answer = Result(account != null && (bool?)account["isSubscriptionCancelled"] == true);
                    break;
                case "/subscription/cancel":
                    ok = account != null && (string)account["planType"] == "subscription";
                    if (ok) account["isSubscriptionCancelled"] = true;
                    answer = Result(ok);
                    break;
                case "/subscription/update":
                    account = null;
                    foreach (var a in _accounts.Values)
                        if ((string)a["subscriptionId"] == values["subscriptionId"] && !string.IsNullOrEmpty(values["subscriptionId"])) account = a;
                    if (account != null && values["action"] == "cycle") account["billingPeriod"] = values["billingPeriod"];
                    if (account != null && values["action"] == "reactivate") account["isSubscriptionCancelled"] = false;
                    answer = Result(account != null);
                    break;
                case "/message":
                    Messages.Add(values);
                    answer = Result(true);
                    break;
                case "/install/init":
                case "/install/record":
                    InstallRecords.Add(values);
                    Console.WriteLine(path + ": " + values["data"]);
                    answer = Result(true);
                    break;
                case "/welcome/disable":
                    WelcomeDisabled.Add(email);
                    answer = Result(account != null);
                    break;
                default:
                    response.StatusCode = 404;
                    return;
            }
            Write(response, answer.ToString(Formatting.None));
        }
    }
}
