/*
 * Drives ServerComm and LoginManager against an AccountServer listening on a free local address,
 * which the constructor writes into the shared AccountServer setting and Dispose shuts down. Each
 * test builds its own server and a fresh random email. Most tests first run the SignUp helper:
 * send a code, verify the latest code the server issued, then make the account. The other tests
 * then check sign-in, offline sign-in, password reset, profile edits and subscriptions, and one
 * test checks the status rules on UserAccount alone. The shared "account" collection keeps these
 * tests from running at the same time, since they all write the same process-wide
 * Settings.Default.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Servers;
using SlidePlusCore;
using SlidePlusCore.Comm;
using SlidePlusCore.Login;
using SlidePlusCore.Properties;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The core that the dialogs call, against the account server stand-in, in the order the
    /// dialogs call it.
    /// </summary>
    [Collection("account")]
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server and its own
        /// address.
        /// </summary>
        private readonly AccountServer _server = new AccountServer(StubServer.FreeLocalUrl());
        /// <summary>
        /// A random address keeps accounts and remembered logins saved by earlier tests or runs
        /// from matching this one.
        /// </summary>
        private readonly string _email = Guid.NewGuid().ToString("N") + "@school.test";

        public AccountTests()
        {
            // The setting is process-wide, so it is set again for every test before any ServerComm
            // call reads it.
            Settings.Default["AccountServer"] = _server.Url;
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        /// <summary>
        /// SignUpDialog's steps: details and email, the mailed code, the account.
        /// </summary>
        private void SignUp(string password)
        {
            Assert.True(ServerComm.SendCode(_email, "account-initial", "Ann", "Lee", "School", "Malta", "K-12"));
            // LastCode stands in for reading the mail: it supplies the code the server last issued
            // for this address.
            Assert.True(ServerComm.VerifyCode(_email, _server.LastCode(_email)));
            Assert.True(ServerComm.MakeAccount(_email, "Ann", "Lee", "Malta", "School", password, "K-12"));
        }

        [Fact]
        public async Task SignUpMakesAnUnpaidAccountOnlyWithTheMailedCode()
        {
            Assert.False(await ServerComm.AccountExists(_email));
            ServerComm.SendCode(_email, "account-initial", "Ann", "Lee", "School", "Malta", "K-12");
            var first = _server.LastCode(_email);
            // A resend carries empty profile fields and must give a new code, which makes the
            // first code stale.
            Assert.True(ServerComm.SendCode(_email, "account-resend", "", "", "", "", ""));
            Assert.NotEqual(first, _server.LastCode(_email));
            // Once a new code is sent, the old one is refused, and MakeAccount is refused too
            // until a code is verified.
            Assert.False(ServerComm.VerifyCode(_email, first));
            Assert.False(ServerComm.MakeAccount(_email, "Ann", "Lee", "Malta", "School", "pw1", "K-12"));
            Assert.True(ServerComm.VerifyCode(_email, _server.LastCode(_email)));
            Assert.True(ServerComm.MakeAccount(_email, "Ann", "Lee", "Malta", "School", "pw1", "K-12"));
            Assert.True(await ServerComm.AccountExists(_email));
            var account = await ServerComm.LoginAsync(_email, "pw1", Settings.Default.AppId, SystemStatus.BuildNumber);
            Assert.Equal("Ann", account.name);
            // A newly made account is expected to be on the free plan.
            Assert.True(account.IsFree());
        }

        [Fact]
        public async Task SignInIsRememberedForTheNextOfflineSignIn()
        {
            SignUp("pw1");
            // A wrong password gives null rather than an exception, so a caller can tell a refusal
            // from an unreachable server.
            Assert.Null(await ServerComm.LoginAsync(_email, "wrong", Settings.Default.AppId, SystemStatus.BuildNumber));

            // LoginDialog's online sign-in
            var account = await ServerComm.LoginAsync(_email, "pw1", Settings.Default.AppId, SystemStatus.BuildNumber);
            // The same saves the login dialog makes after an online sign-in, done here in the same
            // order.
            LoginManager.SaveLogin(_email, "pw1");
            LoginManager.RecordLastLogin(_email, "pw1");
            LoginManager.SaveUserAccount(_email, account);
            LoginManager.SaveAvatar(account);

            // RecordLastLogin sets LastEmail, and the saved account can be looked up by it.
            Assert.Equal(_email, LoginManager.GetUserAccount(Settings.Default.LastEmail).email);
            // The last password is stored encrypted, and decrypting it gives back the plain text.
            Assert.Equal("pw1", EncryptString.Decrypt(Settings.Default.LastPassword));
            // Clearing the current account makes the effect of each LoginOffline call visible.
            AccountData.CurrentAccount = null;
            // A wrong password offline returns false and leaves no current account set.
            Assert.False(LoginManager.LoginOffline(_email, "pw2"));
            Assert.Null(AccountData.CurrentAccount);
            Assert.True(LoginManager.LoginOffline(_email, "pw1"));
            Assert.Equal(_email, AccountData.CurrentAccount.email);

            LoginManager.LogOut();
            Assert.Null(AccountData.CurrentAccount);
            // After LogOut the stored last password decrypts to an empty string.
            Assert.Equal("", EncryptString.Decrypt(Settings.Default.LastPassword));
        }

        [Fact]
        public async Task NoServerMeansWebExceptionForTheOfflineFallback()
        {
            // Nothing listens on a fresh free address, so the connection is refused.
            Settings.Default["AccountServer"] = StubServer.FreeLocalUrl();
            // Here LoginAsync throws WebException, which lets a caller fall back to offline
            // sign-in.
            await Assert.ThrowsAsync<WebException>(() => ServerComm.LoginAsync(_email, "pw1", "addin", "1"));
            // AccountExists swallows the same failure and answers false.
            Assert.False(await ServerComm.AccountExists(_email));
        }

        [Fact]
        public async Task PasswordResetNeedsTheCodeThenTheNewPasswordSignsIn()
        {
            SignUp("old");
            // A reset is refused until a "password" code has been sent and verified.
            Assert.False(ServerComm.PasswordReset(_email, "new"));
            ServerComm.SendCode(_email, "password", "", "", "", "", "");
            Assert.True(ServerComm.VerifyCode(_email, _server.LastCode(_email)));
            Assert.True(ServerComm.PasswordReset(_email, "new"));
            // After the reset, the old password gets null and only the new one returns the
            // account.
            Assert.Null(await ServerComm.GetAccountAsync(_email, "old"));
            Assert.Equal(_email, (await ServerComm.GetAccountAsync(_email, "new")).email);
        }

        [Fact]
        public async Task ProfileEditIsStoredAndReadBack()
        {
            SignUp("pw1");
            var edited = await ServerComm.EditProfile(_email, "Anna", "Lee", "College", "Spain", "Higher Education");
            Assert.Equal("Anna", edited.name);
            // The edited account is saved so that the refresh below has the stored login to read
            // back from the server.
            LoginManager.SaveUserAccount(_email, edited);
            var refreshed = await LoginManager.RefreshAccountInfo();
            Assert.Equal("College", refreshed.organization);
            Assert.Equal("Spain", LoginManager.GetCurrentAccount().country);
            // With the server gone, EditProfile returns null rather than throwing, unlike
            // LoginAsync.
            _server.Dispose();
            Assert.Null(await ServerComm.EditProfile(_email, "Anna", "Lee", "School", "Spain", "Higher Education"));
        }

        [Fact]
        public void WelcomeOptOutReachesTheServer()
        {
            SignUp("pw1");
            Assert.True(ServerComm.DisableWelcomeDialog(_email));
            Assert.Contains(_email, _server.WelcomeDisabled);
        }

        [Fact]
        public void EveryProductKeyIsRefusedWithItsCode()
        {
            SignUp("pw1");
            // The refusal comes back through the out argument as an error code, not as an
            // exception.
            Assert.False(ServerComm.ActivateKey(_email, "ABCD-EFGH", out var error));
            Assert.Equal("key-not-found", error);
        }

        [Fact]
        public async Task CancelledSubscriptionRunsOutAndCanBeReactivated()
        {
            SignUp("pw1");
            // A paid subscription that ends ten days from now.
            _server.MarkPaid(_email, "premium", "subscription", DateTime.Now.AddDays(10));
            var account = await ServerComm.GetAccountAsync(_email, "pw1");
            Assert.Equal(AccountStatus.Paid, account.SimpleStatus());
            Assert.False(await ServerComm.GetCancellationStatus(_email));
            Assert.True(ServerComm.RequestCancellation(_email, "It is too expensive"));
            Assert.True(await ServerComm.GetCancellationStatus(_email));
            // Once cancelled, the subscription already counts as ExpiredPaidNotRenewed, although
            // its end date is still ten days away.
            Assert.Equal(AccountStatus.ExpiredPaidNotRenewed, (await ServerComm.GetAccountAsync(_email, "pw1")).SimpleStatus());
            // The same UpdateSubscription call takes the action as a constant. Reactivation needs
            // no extra value, while a cycle change takes the new billing period.
            Assert.True(ServerComm.UpdateSubscription(ServerComm.ReactivateSubscription, account.subscriptionId, ""));
            Assert.True(ServerComm.UpdateSubscription(ServerComm.CycleSubscription, account.subscriptionId, "yearly"));
            account = await ServerComm.GetAccountAsync(_email, "pw1");
            Assert.Equal(AccountStatus.Paid, account.SimpleStatus());
            Assert.Equal("yearly", account.billingPeriod);
        }

        [Fact]
        public void StatusRules()
        {
            var now = DateTime.Now;
            Assert.Equal(AccountStatus.Free, new UserAccount { plan = "free" }.SimpleStatus());
            // A trial whose end is the current moment still counts as Trial, but one that ended a
            // day ago falls back to Free.
            Assert.Equal(AccountStatus.Trial, new UserAccount { plan = "free", isTrial = true, trialEndDate = now }.SimpleStatus());
            Assert.Equal(AccountStatus.Free, new UserAccount { plan = "free", isTrial = true, trialEndDate = now.AddDays(-1) }.SimpleStatus());
            // An organization plan that expires today is still Paid.
            var paid = new UserAccount { plan = "standard", planType = "organization", planExpiryDate = now };
            Assert.Equal(AccountStatus.Paid, paid.SimpleStatus());
            Assert.True(paid.IsOrg() && paid.IsStandard() && !paid.IsSubscription() && !paid.IsFree());
            paid.isSubscriptionCancelled = true;
            // On this non-subscription plan, the cancelled flag does not change the status, unlike
            // the subscription above.
            Assert.Equal(AccountStatus.Paid, paid.SimpleStatus());
            paid.planExpiryDate = now.AddDays(-1);
            Assert.True(paid.IsFree());
            // EndOfDay keeps the date and moves the time to the last tick of that day, here from
            // 9:00 to 23:59:59.9999999.
            Assert.Equal(new DateTime(2026, 3, 12, 23, 59, 59).AddTicks(9999999), new DateTime(2026, 3, 12, 9, 0, 0).EndOfDay());
        }
    }
}
