using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using DialogViews.Dialogs;
using SlidePlusCore;
using SlidePlusCore.Services;
using SlidePlusCore.Views;
using UpdateLib;
using UpdateLib.Updater;

namespace DesktopExample
{
    /// <summary>
    /// The caller's part of the libraries: it hosts the whiteboard, a background tile and the saved
    /// image, opens the dialogs one after another, and starts the update monitor.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly UpdateMonitor _updateMonitor = new UpdateMonitor();
        private bool _welcomeShown;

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
            // The profile dialog gives true when the user has signed out.
            SystemStatus.ShowProfileDialog = () =>
            {
                if (new ProfileDialog { Owner = this }.ShowDialog() == true) AccountButtons.Visibility = Visibility.Collapsed;
            };
            Whiteboard.OnImageSaved += SaveImage;
            SavedImage.DeleteImage += DeleteImage;
            // The update check compares the server's version with this program's.
            UpdateUtils.MainAssembly = Assembly.GetExecutingAssembly();
            _updateMonitor.StartUpdateCheck();
        }

        /// <summary>
        /// The saved whiteboard goes to the account's whiteboard folder, where WhiteBoardStorage reads it.
        /// </summary>
        private void SaveImage(BitmapSource image)
        {
            var storage = new WhiteBoardStorage(AccountData.LogInEmail);
            var id = Guid.NewGuid().ToString("N");
            var path = storage.ImagePath(id);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (var file = File.Create(path))
                encoder.Save(file);
            SavedImage.AddImage(storage.GetBitmapImage(id), id);
        }

        private void DeleteImage(string id)
        {
            File.Delete(new WhiteBoardStorage(AccountData.LogInEmail).ImagePath(id));
            SavedImage.ClearImage();
        }

        private void SignIn_Click(object sender, RoutedEventArgs e)
        {
            ShowLogin(null, null);
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            UpdateCtrl.ShowDialog();
        }

        private void Profile_Click(object sender, RoutedEventArgs e)
        {
            SystemStatus.ShowProfileDialog();
        }

        private void FreePlan_Click(object sender, RoutedEventArgs e)
        {
            new FreeNotificationDialog(NotificationOrigin.Feature) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Each dialog names the next one as it closes; it is opened once the first has returned.
        /// With no email given, the last sign-in is filled in. The first sign-in shows the welcome.
        /// </summary>
        private void ShowLogin(string email, string password)
        {
            Action next = null;
            var signedIn = new LoginDialog(email == null)
            {
                Owner = this,
                Email = email,
                Password = password,
                OnSignUp = () => next = ShowSignUp,
                OnForgotPwd = () => next = ShowForgotPassword,
                OnActivate = () => next = () => new FreeNotificationDialog(NotificationOrigin.Startup) { Owner = this }.ShowDialog()
            }.ShowDialog() == true;
            if (signedIn) AccountButtons.Visibility = Visibility.Visible;
            if (signedIn && !_welcomeShown)
            {
                _welcomeShown = true;
                new WelcomeDialog { Owner = this }.ShowDialog();
            }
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
