/*
 * A sign-in window that logs in online through the server when a connection is detected, and
 * otherwise checks credentials cached on the machine. A server call that fails with a WebException
 * also falls back to the offline check. Success saves the logged-in flag and the credentials, then
 * closes the window with DialogResult true. The forgot-password, sign-up and activate exits close
 * it with false and then invoke the matching callback. When asked to, it prefills the email and
 * password from the last recorded login once the window has loaded.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using DialogViews.Annotations;
using SlidePlusCore;
using SlidePlusCore.Comm;
using SlidePlusCore.Login;
using SlidePlusCore.Properties;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.Forms.MessageBox;

namespace DialogViews.Dialogs
{
    /// <summary>
    /// Interaction logic for LoginDialog.xaml
    /// </summary>
    public partial class LoginDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Read only in the Loaded handler to decide whether to prefill from the last login.
        /// </summary>
        private readonly bool _useCurrentAccount;
        /// <summary>
        /// These callbacks run after DialogResult has been set to false, so the caller's next
        /// dialog opens after this one closes.
        /// </summary>
        public Action OnForgotPwd;
        public Action OnSignUp;
        public Action OnActivate;

        public LoginDialog(bool useCurrentAccount)
        {
            _useCurrentAccount = useCurrentAccount;
            InitializeComponent();
        }


        private void ShowSignInLoading(bool inProgress)
        {
            // Swaps the sign-in button for a progress button; each failure path calls this with
            // false to restore the button.
            SignInButton.Visibility = inProgress ? Visibility.Collapsed : Visibility.Visible;
            ProgressButton.Visibility = inProgress ? Visibility.Visible : Visibility.Collapsed;
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            ShowSignInLoading(true);
            if (ServerComm.IsConnectedToInternet())
            {
                SignInFromButton(EmailTb.Text.Trim().ToLower(), PwdTb.Password);
            }
            else
            {
                OfflineLogin(EmailTb.Text.Trim().ToLower(), PwdTb.Password);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_useCurrentAccount)
            {
                // A missing account, or one with a blank email, leaves the email field empty.
                var lastAccount = LoginManager.GetUserAccount(Settings.Default.LastEmail);

                string email = string.IsNullOrWhiteSpace(lastAccount?.email) ? "" : lastAccount.email;
                // The stored password is kept encrypted in settings and decrypted here for
                // prefilling.
                string pwd = EncryptString.Decrypt(Settings.Default.LastPassword);

                // Set through the properties so PropertyChanged is raised for each.
                Email = email;
                Password = pwd;

            }
        }

        public void ForgotPwd()
        {
            DialogResult = false;
            OnForgotPwd?.Invoke();
        }

        public void ActivateAccount()
        {
            //Use this email for registration in account dialog
            AccountData.UseLogInEmail = true;
            AccountData.LogInEmail = Email;

            OpenOtherDialog = true;
            DialogResult = false;
            OnActivate?.Invoke();
        }

        public bool OpenOtherDialog { get; set; }

        private string _email;
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged();
            }
        }

        private string _password;
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged();
            }
        }

        public void SignUp()
        {
            DialogResult = false;
            OnSignUp?.Invoke();
        }

        private void ShowError(string error)
        {
            // Dispatcher.Invoke runs the message box on the window's UI thread, even when called
            // after an await.
            this.Dispatcher.Invoke(() =>
                MessageBox.Show(error, "Fendelix ClassPoint", MessageBoxButtons.OK, MessageBoxIcon.Exclamation));
            return;
        }

        private void OfflineLogin(string em, string pw)
        {
            // Failure also saves IsLoggedIn as false, so a stale logged-in flag does not survive a
            // rejected offline attempt.
            var result = LoginManager.LoginOffline(em, pw);
            if (!result)
            {
                ShowError("Failed to sign you in. Please check your email and password.");
                Settings.Default.IsLoggedIn = false;
                Settings.Default.Save();

                ShowSignInLoading(false);
                return;
            }
            Settings.Default.IsLoggedIn = true;
            Settings.Default.Save();

            // Records this email and password as the last login, which the prefill path reads next
            // time.
            LoginManager.RecordLastLogin(em, pw);
            DialogResult = true;
        }

        /// <summary>
        /// Being async void, it catches its own exceptions; an empty email or password returns
        /// quietly after the button is restored.
        /// </summary>
        private async void SignInFromButton(string em, string pw)
        {
            try
            {
                if (string.IsNullOrEmpty(em) || string.IsNullOrEmpty(pw))
                {
                    ShowSignInLoading(false);
                    return;
                }

                var result = await ServerComm.LoginAsync(em, pw, Settings.Default.AppId, SystemStatus.BuildNumber);
                if (result == null)
                {
                    ShowError("Failed to sign you in. Please check your email or password.");
                    ShowSignInLoading(false);
                    return;
                }

                // The server's email is lowercased and compared with the already lowercased input;
                // a mismatch counts as a failed sign-in.
                if (result.email.ToLower() == em)
                {
                    Settings.Default.IsLoggedIn = true;
                    Settings.Default.Save();

                    // Credentials, account and avatar are all stored before DialogResult closes
                    // the window.
                    LoginManager.SaveLogin(em, pw);
                    LoginManager.RecordLastLogin(em, pw);
                    LoginManager.SaveUserAccount(em, result);
                    LoginManager.SaveAvatar(result);
                    DialogResult = true;
                }
                else
                {
                    ShowError("Failed to sign you in. Please check your email or password.");
                    ShowSignInLoading(false);
                }
            }
            catch (WebException exception)
            {
                // A network-level failure during the server call falls back to the cached
                // credentials instead of showing an error.
                OfflineLogin(em, pw);
            }
            catch (Exception exception)
            {
                // Any other exception ends the attempt with a connection message and a restored
                // sign-in button.
                ShowError("There is an error connecting to ClassPoint. Please contact our support..");
                ShowSignInLoading(false);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ForgotPwdLink_Click(object sender, RoutedEventArgs e)
        {
            ForgotPwd();
        }

        private void SignUpLink_Click(object sender, RoutedEventArgs e)
        {
            SignUp();
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            ActivateAccount();
        }
    }
}
