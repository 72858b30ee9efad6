/*
 * A three-step password reset wizard whose panels advance as flags on a shared view model are set.
 * Step one checks the email's account on the server and requests a code. Step two checks the code.
 * Step three sets the new password, signs in with it to fetch the account, and caches that account
 * locally before the final step. The view model holds the email and password across all steps, so
 * its Email must be filled before the existence check or code request runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using SlidePlusCore.Comm;
using SlidePlusCore.Login;
using MessageBox = System.Windows.Forms.MessageBox;

namespace DialogViews.Dialogs
{
    /// <summary>
    /// Interaction logic for ForgotPassword.xaml
    /// </summary>
    public partial class ForgotPassword : Window
    {
        /// <summary>
        /// Serves as DataContext and keeps the email, password and step flags for the whole wizard.
        /// </summary>
        private ForgotPasswordViewModel _vm;
        /// <summary>
        /// Run after the window has closed, when the user picks sign in from the final step.
        /// </summary>
        public Action OnSignIn;

        public ForgotPassword()
        {
            InitializeComponent();

            // A forgotten password may come before any sign-in on this machine, with no account yet.
            var account = LoginManager.GetCurrentAccount();
            // With no saved account the name is null, and the view model is built with null.
            string firstName = account?.name;
            _vm = new ForgotPasswordViewModel(firstName);

            DataContext = _vm;
        }

        private async void Step1Next_Click(object sender, RoutedEventArgs e)
        {
            // A binding validation error on the email box stops the step silently, leaving its own
            // error display as the only feedback.
            if (Validation.GetHasError(EmailTb))
            {
                return;
            }

            // If the binding has not yet pushed a value, the box text is copied in so later calls
            // have an email.
            if(string.IsNullOrEmpty(_vm.Email))
            {
                _vm.Email = EmailTb.Text;
            }

            // UserExists has already shown its message when it returns false, so this only has to
            // stop.
            if (!await UserExists())
            {
                return;
            }

            SendCode();
            _vm.Step2 = true;
        }

        private async Task<bool> UserExists()
        {
            // Trimming means spaces pasted around the address do not make the lookup fail.
            var exists = await ServerComm.AccountExists(_vm.Email.Trim());
            if (!exists)
            {
                MessageBox.Show("Error finding your account. Please try again later.", "Fendelix ClassPoint",
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The first send from step one passes no argument and stays silent; the resend link passes
        /// true to confirm with a message.
        /// </summary>
        public void SendCode(bool showMessage = false)
        {
            ServerComm.SendCode(_vm.Email.Trim(), "password", "", "", "", "", "");
            if (showMessage)
            {
                MessageBox.Show("A new verification code has been sent to your email.", "Fendelix ClassPoint", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


        private void Step2Next_Click(object sender, RoutedEventArgs e)
        {
            var result = ServerComm.VerifyCode(EmailTb.Text, CodeTb.Text);
            // A rejected code keeps the user on step two, where they can retry or resend.
            if (!result)
            {
                System.Windows.MessageBox.Show("Your verification code is invalid or expired.");
                return;
            }

            _vm.Step3 = true;
        }

        private async void Step3Next_Click(object sender, RoutedEventArgs e)
        {
            // Checked locally before any server call.
            if (!_vm.PasswordsMatch())
            {
                System.Windows.MessageBox.Show("Passwords must match.");
                return;
            }

            if (ServerComm.PasswordReset(_vm.Email.Trim().ToLower(), _vm.Password))
            {
                // Signs in with the new password to get the account, then caches it under the
                // email the server returned.
                var account = await ServerComm.GetAccountAsync(_vm.Email.Trim().ToLower(), _vm.Password);
                LoginManager.SaveUserAccount(account.email, account);

                // Replaces the name from the constructor with the name on the fetched account.
                _vm.FirstName = account.name;
                _vm.Step4 = true;
            }
            else
            {
                System.Windows.MessageBox.Show("Unable to change your password.");
            }
        }

        private void AfterResend()
        {
            // Nothing in this class makes Resend visible again, so the link can be used once per
            // window.
            Resend.Visibility = Visibility.Collapsed;
            CantReceiveCode.Visibility = Visibility.Visible;
        }

        private void HyperlinkResend_Click(object sender, RoutedEventArgs e)
        {
            SendCode(true);
            AfterResend();
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing first means the sign-in handler runs after this window is gone.
            Close();
            OnSignIn?.Invoke();
        }

        private void HyperlinkNoCode_Click(object sender, RoutedEventArgs e)
        {
            // The email is Base64-encoded from UTF-8 and then URL-escaped, because Base64 text can
            // contain '+', '/' and '='.
            var email = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(EmailTb.Text));
            string url = "https://www.product-site.example/cant-receive-otp/?fr=" + Uri.EscapeDataString(email);
            System.Diagnostics.Process.Start(url);
        }
    }
}
