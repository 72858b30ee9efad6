using System;
using System.Windows;
using DialogViews.Dialogs;
using SlidePlusCore;
using SlidePlusCore.Services;
using SlidePlusCore.Views;
using UpdateLib;

namespace DesktopExample
{
    /// <summary>
    /// The caller's part of the libraries: it hosts the whiteboard and a background tile, opens the
    /// dialogs one after another, and starts the update monitor.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly UpdateMonitor _updateMonitor = new UpdateMonitor();

        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }

        public MainWindow()
        {
            InitializeComponent();
            // The toolbar sizes its buttons when it loads, so the size is set before that.
            Whiteboard.SetButtonSize(40, 40);
            Selector.Entry = WhiteBoardStorage.MakeEntry(0, WbEntryType.WhitePaper);
            SystemStatus.ShowProfileDialog = () => new ProfileDialog { Owner = this }.ShowDialog();
            _updateMonitor.StartUpdateCheck();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            new WelcomeDialog { Owner = this }.ShowDialog();
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            ShowLogin(null, null);
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            UpdateCtrl.ShowDialog();
        }

        /// <summary>
        /// Each dialog names the next one as it closes; it is opened once the first has returned.
        /// With no email given, the last sign-in is filled in.
        /// </summary>
        private void ShowLogin(string email, string password)
        {
            Action next = null;
            new LoginDialog(email == null)
            {
                Owner = this,
                Email = email,
                Password = password,
                OnSignUp = () => next = ShowSignUp,
                OnForgotPwd = () => next = ShowForgotPassword,
                OnActivate = () => next = () => new FreeNotificationDialog(NotificationOrigin.Startup) { Owner = this }.ShowDialog()
            }.ShowDialog();
            next?.Invoke();
        }

        private void ShowSignUp()
        {
            Action next = null;
            new SignUpDialog { Owner = this, OnSignIn = (email, password) => next = () => ShowLogin(email, password) }.ShowDialog();
            next?.Invoke();
        }

        private void ShowForgotPassword()
        {
            Action next = null;
            new ForgotPassword { Owner = this, OnSignIn = () => next = () => ShowLogin(null, null) }.ShowDialog();
            next?.Invoke();
        }
    }
}
