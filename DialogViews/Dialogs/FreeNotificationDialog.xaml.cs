/*
 * Prompts a free-tier user to subscribe or to unlock with a product key. On load it reads the
 * current account to choose the trial state and decide whether another trial may be requested. It
 * exposes that state through properties that raise PropertyChanged. Entering a key opens a
 * dialog-host panel. A successful activation refreshes the account, swaps in a success panel and
 * plays an unlock animation. A failed one maps the server's error code to a readable message.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using SlidePlusCore.Annotations;
using SlidePlusCore;
using SlidePlusCore.Comm;
using SlidePlusCore.Views;
using WpfAnimatedGif;


namespace DialogViews.Dialogs
{
    /// <summary>
    /// Interaction logic for FreeNotificationDialog.xaml
    /// </summary>
    public partial class FreeNotificationDialog : Window,INotifyPropertyChanged
    {
        /// <summary>
        /// Set from the constructor and exposed through Origin.
        /// </summary>
        private NotificationOrigin _origin;
        /// <summary>
        /// Chosen in the Loaded handler from the current account.
        /// </summary>
        private TrialState _currentTrialState;
        private bool _canRequestAnotherTrial;

        public FreeNotificationDialog(NotificationOrigin origin)
        {
            // Assigned to the field directly, so no PropertyChanged is raised for the initial
            // value.
            _origin = origin;
            InitializeComponent();
        }

        public TrialState CurrentTrialState
        {
            get => _currentTrialState;
            set
            {
                _currentTrialState = value;
                OnPropertyChanged();
            }
        }

        public bool CanRequestAnotherTrial
        {
            get => _canRequestAnotherTrial;
            set
            {
                _canRequestAnotherTrial = value;
                OnPropertyChanged();
            }
        }

        public NotificationOrigin Origin
        {
            get => _origin;
            set
            {
                _origin = value;
                OnPropertyChanged();
            }
        }

        private void FreeNotificationDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            // An account flagged as trial is treated as already past its trial.
            if (AccountData.CurrentAccount.isTrial)
            {
                CurrentTrialState = TrialState.AfterTrial;

                //check trial end date 30 days (1 month after) to see if they have trial available
                var trialElapsedDate = DateTime.Now - AccountData.CurrentAccount.trialEndDate;
                // For example, a trial that ended 40 days ago gives 40 >= 30, which is true. One
                // that ended 10 days ago, or whose end date is still ahead (a negative span),
                // gives false.
                CanRequestAnotherTrial = trialElapsedDate.TotalDays >= 30;

            }
            else
            {
                // Non-trial accounts get BeforeTrial, and CanRequestAnotherTrial keeps its default
                // of false.
                CurrentTrialState = TrialState.BeforeTrial;
            }
        }

        private void ButtonSubscribe_OnClick(object sender, RoutedEventArgs e)
        {
            ServerComm.OpenSubscriptionPage();
            // In WPF, setting DialogResult closes a window shown with ShowDialog.
            DialogResult = false;
        }

        private void EnterProductKey(object sender, RoutedEventArgs e)
        {
            // Resets to the entry panel every time, so an earlier success panel is not shown
            // again.
            GridVerify.Visibility = Visibility.Visible;
            GridSuccess.Visibility = Visibility.Collapsed;
            DialogHostActivate.CloseOnClickAway = true;
            DialogHostActivate.IsOpen = true;
        }

        private void VerifyKeyButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The key is normalized before sending, e.g. " abcd-1234 " becomes "ABCD-1234".
            string key = KeyTb.Text.Trim().ToUpper();

            // On failure, the error code in error is turned into display text by GetDisplayError.
            var result = ServerComm.ActivateKey(AccountData.LogInEmail, key, out var error);
            if (result)
            {
                ServerComm.RefreshAccountDetails();

                GridVerify.Visibility = Visibility.Collapsed;
                GridSuccess.Visibility = Visibility.Visible;

                var animationController = ImageBehavior.GetAnimationController(ImageUnlock);
                // Rewinds to frame zero so the unlock animation plays from its start on each
                // success.
                animationController.GotoFrame(0);
                animationController.Play();

                // After success, clicking outside no longer closes the panel, so it is left
                // through its own controls.
                DialogHostActivate.CloseOnClickAway = false;
            }
            else
            {
                TextBlockError.Text = GetDisplayError(error);
                TextBlockError.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// Any unmatched code, including null, falls through to "Unknown error."
        /// </summary>
        private string GetDisplayError(string errorMessage)
        {
            switch (errorMessage)
            {
                case "key-not-found":
                    return "Key is invalid.";
                case "account-not-found":
                    return "Your account does not exist.";
                case "key-used-before":
                    return "You have used this key before.";
                case "max-activations-reached":
                    return "Maximum activations reached.";
                case "domain-mismatch":
                    return "Key does not match your email domain.";
                case "error-canot-use-before-date":
                    return "Key cannot be used before start date.";
                case "error-key-expired":
                    return "The key has expired.";
                default:
                    return "Unknown error.";
            }
        }

        private void KeyTb_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clears a stale error as soon as the user returns to the key box to retry.
            TextBlockError.Visibility = Visibility.Collapsed;
        }

        private void HyperlinkSupport_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("mailto://support@helpdesk.example");
        }

        private void ProfileButton_OnClick(object sender, RoutedEventArgs e)
        {
            //close the dialogs then access profile dialog
            DialogHostActivate.IsOpen = false;
            // The dialog host and window are closed before the profile dialog is requested;
            // ShowProfileDialog may be unset, so it is invoked null-safely.
            Close();
            SystemStatus.ShowProfileDialog?.Invoke();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void HyperlinkEnterKey_OnClick(object sender, RoutedEventArgs e)
        {
            // Shares the same entry path as the other key button.
            EnterProductKey(sender, e);
        }
    }
}
