/*
 * Code-behind for a multi-step sign-up window whose state lives in a SignUpViewModel set as the
 * DataContext. Each Next handler first checks binding validation errors and required fields, then
 * advances by setting the view model's next step flag. Step 1 collects profile fields, step 2
 * rejects an existing email and requests a code, and step 3 verifies the code, creates the account
 * and confirms it. The steps must run in order, because later handlers reuse values entered
 * earlier.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Application = System.Windows.Application;
using MessageBox = System.Windows.Forms.MessageBox;

namespace DialogViews.Dialogs
{
    /// <summary>
    /// Interaction logic for SignUpDialog.xaml
    /// </summary>
    public partial class SignUpDialog : Window
    {
        /// <summary>
        /// Shared with the XAML bindings; most handlers read entered values from here rather than
        /// from the controls.
        /// </summary>
        private SignUpViewModel _vm;

        /// <summary>
        /// Optional callback taking an email and a password; both sign-in handlers check it for
        /// null before calling it.
        /// </summary>
        public Action<string, string> OnSignIn;

        public SignUpDialog()
        {
            InitializeComponent();
            _vm = new SignUpViewModel();
            DataContext = _vm;
        }

        private void Step1Next_Click(object sender, RoutedEventArgs e)
        {
            //Validate the name fields
            if (Validation.GetHasError(FnTb) || Validation.GetHasError(LnTb))
                return;

            // A validation error stops the step silently, while empty or null fields are reported
            // one at a time, stopping at the first one missing.
            if (string.IsNullOrEmpty(this._vm.FirstName))
            {
                System.Windows.MessageBox.Show("First name is required.");
                return;
            }

            if (string.IsNullOrEmpty(this._vm.LastName))
            {
                System.Windows.MessageBox.Show("Last name is required.");
                return;
            }

            if (string.IsNullOrEmpty(this._vm.Organization))
            {
                System.Windows.MessageBox.Show("Organization is required.");
                return;
            }

            if (string.IsNullOrEmpty(this._vm.Sector))
            {
                System.Windows.MessageBox.Show("Sector  is required.");
                return;
            }

            if (string.IsNullOrEmpty(this._vm.Country))
            {
                System.Windows.MessageBox.Show("Country is required.");
                return;
            }


            //Show the next step
            _vm.Step2 = true;
        }

        private async void Step2Next_Click(object sender, RoutedEventArgs e)
        {
            //Validate
            if (Validation.GetHasError(EmailTb) || Validation.GetHasError(PwdTb))
                return;
            if (string.IsNullOrEmpty(this._vm.Email))
                System.Windows.MessageBox.Show("Email is required.");
            else if (string.IsNullOrEmpty(this._vm.Password))
                System.Windows.MessageBox.Show("Password is required.");
            else
            {
                // Only reached when both fields are filled; an existing account stops the flow
                // here and step 3 stays hidden.
                if (await SlidePlusCore.Comm.ServerComm.AccountExists(this._vm.Email))
                    System.Windows.MessageBox.Show("This email belongs to an existing user.");
                else
                {
                    // The result is not inspected, so step 3 is shown as soon as this returns; the
                    // step-1 profile fields travel with the purpose tag.
                    SlidePlusCore.Comm.ServerComm.SendCode(this._vm.Email, "account-initial", this._vm.FirstName, this._vm.LastName, this._vm.Organization, this._vm.Country, this._vm.Sector);
                    
                    //Show next
                    _vm.Step3 = true;
                }

            }
        }



        private async void Step3Next_Click(object sender, RoutedEventArgs e)
        {
            if (Validation.GetHasError(CodeTb))
                return;

            // If the bound Code is empty, the trimmed box text is used instead.
            if (string.IsNullOrEmpty(this._vm.Code))
                this._vm.Code = CodeTb.Text.Trim();
            //Verify code
            if (SlidePlusCore.Comm.ServerComm.VerifyCode(_vm.Email, _vm.Code))
            {
                //Make account
                if (!SlidePlusCore.Comm.ServerComm.MakeAccount(_vm.Email, _vm.FirstName, _vm.LastName, _vm.Country, _vm.Organization, _vm.Password, _vm.Sector))
                {
                    System.Windows.MessageBox.Show("Error creating your account. Please contact ClassPoint support.");
                    return;
                }

                //Check account is done
                if (!await SlidePlusCore.Comm.ServerComm.AccountExists(_vm.Email.ToLower()))
                {
                    System.Windows.MessageBox.Show("Error creating your account. Please contact ClassPoint support.");
                    return;
                }

                //Show next
                _vm.Step4 = true;
            }
            else
            {
                System.Windows.MessageBox.Show("Your code is invalid or expired.");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
        }


        private void HyperlinkSignIn_Click(object sender, RoutedEventArgs e)
        {
            // Empty strings give the callback no credentials, and the window closes after it runs.
            if (OnSignIn != null)
                OnSignIn("", "");
            this.Close();
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            // Here the window closes first, then the callback receives the step-2 email and
            // password.
            this.Close();
            if (OnSignIn != null)
                OnSignIn(_vm.Email, _vm.Password);
        }


        private void AfterResend()
        {
            // Hidden keeps the resend link's layout space, so the other link appears without
            // shifting anything.
            Resend.Visibility = Visibility.Hidden;
            CantReceiveCode.Visibility = Visibility.Visible;
        }

        private void HyperlinkResend_Click(object sender, RoutedEventArgs e)
        {
            // Only the email matters for a resend, so the profile fields are passed as empty
            // strings.
            SlidePlusCore.Comm.ServerComm.SendCode(_vm.Email, "account-resend", "", "", "", "", "");
            MessageBox.Show("A new verification code has been sent to your email.", "Fendelix ClassPoint",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            AfterResend();
        }

        private void CodeTb_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == Key.Return))
            {
                // Enter is marked handled so it goes no further, then step 3 runs with null
                // arguments, which it never reads.
                e.Handled = true;
                Step3Next_Click(null, null);
            }
        }

        private void HyperlinkNoCode_Click(object sender, RoutedEventArgs e)
        {
            // The email is taken from the box and sent as Base64 of its UTF-8 bytes, escaped for the URL.
            string EmailEncoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(EmailTb.Text));
            Process.Start("https://www.signup-support.example/cant-receive-otp/?fr=" + System.Uri.EscapeDataString(EmailEncoded));
        }
    }
}
