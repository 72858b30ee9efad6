/*
 * Shows the signed-in account in a profile window and lets the user edit name, organization,
 * country and sector, replace the avatar, and start subscription actions such as changing the
 * billing cycle, cancelling or reactivating. A ProfileViewModel is the DataContext. RefreshProfile
 * reads the account from LoginManager, refreshing it from the server when online, and copies it
 * into the view model on the dispatcher; it then loads the avatar and raises OnRefreshLoginInfo.
 * EditProfile pushes edits to the server when the view model raises RefreshData and again when the
 * window closes, and a successful save triggers another refresh. Window_Loaded subscribes to
 * ServerComm.ReloadAccount and Window_Closing unsubscribes, so server reloads re-read the profile
 * only while the window is open.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using MaterialDesignThemes.Wpf;
using SlidePlusCore;
using SlidePlusCore.Comm;
using SlidePlusCore.Login;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace DialogViews.Dialogs
{
    public partial class ProfileDialog
    {
        /// <summary>
        /// Raised after profile data or the avatar has been refreshed, so the owner can update its
        /// own login display.
        /// </summary>
        public Action OnRefreshLoginInfo;
        /// <summary>
        /// Raised when the user chooses to upgrade or activate; the owner decides what that opens.
        /// </summary>
        public Action OnActivate;
        
        /// <summary>
        /// Every refresh writes into this view model on the UI thread, and the bindings show it.
        /// </summary>
        private ProfileViewModel _vm;
        
        /// <summary>
        /// Must be assigned by the owner before RootGrid_OnMouseLeftButtonDown runs, because that
        /// handler calls into it directly.
        /// </summary>
        public CroppingImageLibrary.CroppingAdorner Cropper;
        
        public ProfileDialog()
        {
            _vm = new ProfileViewModel();
            InitializeComponent();
            DataContext = _vm;
            
            // When the view model asks for a refresh, its current fields go to EditProfile, which
            // sends nothing unless they differ from the stored account.
            _vm.RefreshData += () =>
            {
                EditProfile(_vm.Email,
                    _vm.FirstName,
                    _vm.LastName,
                    _vm.Organization,
                    _vm.Country,
                    _vm.Sector);
            };
        }
        
        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog and reports false, which
        /// keeps this path apart from LogOut, which reports true.
        /// </summary>
        private void DoActivate()
        {
            DialogResult = false;
            OnActivate?.Invoke();
        }

        /// <summary>
        /// The bool argument is ignored; the owner is only told to refresh its login info.
        /// </summary>
        private void RefreshProfileImage(bool obj)
        {
            OnRefreshLoginInfo?.Invoke();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first load passes isInitializing true, so the view model's Initializing flag
            // stays set until the avatar step clears it.
            RefreshProfile(true, true);
            // Removed again in Window_Closing, so a server reload refreshes this window only while
            // it is open.
            ServerComm.ReloadAccount += ServerCommOnReloadAccount;
        }

        private void ServerCommOnReloadAccount()
        {
            // Server-triggered reloads refresh the display without marking the view model as
            // initializing.
            RefreshProfile(true, false);
        }
        
        private void LogOut()
        {
            LoginManager.LogOut();
            // True tells the caller that the dialog closed because the user signed out.
            DialogResult = true;
        }

        private void SignOutButton_Click(object sender, RoutedEventArgs e)
        {
            LogOut();
        }

        private void RefreshInfo(bool refreshPage)
        {
            // RefreshProfile is async void and returns at its first await, so the
            // OnRefreshLoginInfo below fires before the new data arrives; RefreshProfile raises it
            // again once the avatar has loaded.
            RefreshProfile(refreshPage);
            OnRefreshLoginInfo?.Invoke();
        }

        /// <summary>
        /// Decodes in-memory bytes into a frozen BitmapImage. It returns null for null or empty
        /// data and for bytes that fail to decode.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            if (imageData == null || imageData.Length == 0) return null;
            
            try
            {
                var image = new BitmapImage();
                using (var mem = new MemoryStream(imageData))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad reads all pixels during EndInit, which is what lets the MemoryStream
                    // be disposed as soon as the using block ends.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();
                }
                // A frozen image can be used from threads other than the one that built it, which
                // is needed here because RefreshProfile loads images on a worker thread and hands
                // them to the dispatcher.
                image.Freeze();
                return image;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the server copy of the avatar when online and the server returns bytes; otherwise
        /// it loads the file at path. If the server bytes fail to decode, the result is null and
        /// the file is not tried.
        /// </summary>
        private async System.Threading.Tasks.Task<BitmapImage> LoadAvatar(string path)
        {
            if (SystemStatus.IsOnline)
            {
                var data = await ServerComm.GetAvatar(_vm.Email);
                if (data.Length > 0)
                {
                    return LoadImage(data);
                }
            }
            
            var bitmap = new BitmapImage();
            try
            {
                // Opening the file first makes a missing or unreadable file throw into the catch
                // and yield null; the bitmap itself loads from the Uri.
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                //create the bitmap
                bitmap.BeginInit();
                // IgnoreImageCache together with OnLoad forces a fresh read of the file, so a
                // replaced avatar at the same path shows up and the file is not held open.
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(path);
                bitmap.EndInit();
            }
            catch
            {
                return null;
            }
            return bitmap;
        }

        /// <summary>
        /// Fetches the account on a thread-pool thread and sends every view-model and control
        /// update back through Dispatcher.InvokeAsync. With refreshInfo false, only the fetch and
        /// the write to AccountData.CurrentAccount happen and nothing is displayed.
        /// </summary>
        private async void RefreshProfile(bool refreshInfo, bool isInitializing = false)
        {
            await System.Threading.Tasks.Task.Run(async () =>
            {
                var ua = LoginManager.GetCurrentAccount();
                if (SystemStatus.IsOnline)
                {
                    // A non-null server result replaces both the local copy and
                    // AccountData.CurrentAccount; a null result keeps the cached account.
                    var ruaResult = await LoginManager.RefreshAccountInfo();
                    if (ruaResult != null)
                    {
                        ua = ruaResult;
                        AccountData.CurrentAccount = ua;
                    }
                }
                try
                {
                    if (refreshInfo)
                    {
                        await Dispatcher.InvokeAsync(delegate 
                        {
                            _vm.AccountStatus = ua.SimpleStatus();
                            // DaysLeft is computed only for this status, so in other states it
                            // keeps its earlier value.
                            if (_vm.AccountStatus == AccountStatus.ExpiredPaidNotRenewed)
                            {
                                var endOfDay = ua.planExpiryDate.EndOfDay();
                                var today = DateTime.Now.EndOfDay();
                                // TimeSpan.Days truncates toward zero: a gap of 2 days 23 hours
                                // gives 2, and a negative gap gives a negative count.
                                var dateDiff = endOfDay - today;
                                _vm.DaysLeft = dateDiff.Days;
                            }
                            _vm.IsFree = ua.IsFree();
                            _vm.IsPaid = !_vm.IsFree;
                            // ANDing with IsPaid forces the org, subscription and standard flags
                            // to false on a free account.
                            _vm.IsOrg = ua.IsOrg() && _vm.IsPaid;
                            _vm.IsSubscription = ua.IsSubscription() && _vm.IsPaid;
                            _vm.IsSubscriptionCancelled = ua.isSubscriptionCancelled;
                            _vm.IsStandard = ua.IsStandard() && _vm.IsPaid;
                            _vm.ExpireDate = ua.planExpiryDate.ToReadable();
                            _vm.BillingDate = ua.nextBillingDate.ToReadable();
                            _vm.BillingPeriod = ua.billingPeriod;
                            // EditBillingPeriod starts equal to the current period, so the billing
                            // dialog opens with the current choice selected.
                            _vm.EditBillingPeriod = ua.billingPeriod;
                            _vm.Initializing = isInitializing;
                            _vm.Email = ua.email;
                            _vm.FirstName = ua.name;
                            _vm.LastName = ua.lastname;
                            _vm.Organization = ua.organization;
                            _vm.Country = ua.country;
                            _vm.Sector = ua.sector;
                            // IndexOf returns -1 when the country is not in the list, and a
                            // SelectedIndex of -1 clears the combo box selection.
                            CountryCb.SelectedIndex = _vm.Countries.IndexOf(_vm.Country);
        
                        },System.Windows.Threading.DispatcherPriority.Normal);

                        // The avatar load may call the server, so it runs on the worker thread
                        // after the text fields are already shown.
                        var imgName = LoginManager.GetAvatarImagePath(ua);
                        var img = await LoadAvatar(imgName);
                        await Dispatcher.InvokeAsync(delegate
                        {
                            _vm.ProfileImage = img;
                            _vm.Initializing = false;
                            OnRefreshLoginInfo?.Invoke();
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
                catch (Exception e)
                {
                    
                }
            });
        }

        /// <summary>
        /// Sends edits only when online, when ChangesFound sees a difference and when email is
        /// non-empty. ChangesFound reads the view model, not these arguments, so callers pass the
        /// view model's own values. Name, last name and organization are trimmed before sending. A
        /// non-null server result triggers RefreshProfile on the UI thread to show the saved data.
        /// </summary>
        public async void EditProfile(string email, string name, string lastname, string organization, string country, string sector)
        {
            if (SystemStatus.IsOnline)
            {
                if (!ChangesFound()) return;
                if (string.IsNullOrEmpty(email)) return;
                await System.Threading.Tasks.Task.Run(async () =>
                {
                    var ua =  await ServerComm.EditProfile(email, name?.Trim(), lastname?.Trim(), organization?.Trim(), country, sector);
                    if (ua != null)
                    {
                        Dispatcher.Invoke(delegate
                        {
                            RefreshProfile(true, true);
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Compares the view model with the stored account using string equality, so extra spaces,
        /// or null on one side and an empty string on the other, count as a change. Email and
        /// billing fields are not compared.
        /// </summary>
        private bool ChangesFound()
        {
            var ua = LoginManager.GetCurrentAccount();
            return ua.name != _vm.FirstName ||
                   ua.lastname != _vm.LastName ||
                   ua.organization != _vm.Organization ||
                   ua.country != _vm.Country ||
                   _vm.Sector != ua.sector;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribing first stops server reloads from refreshing a closing window.
            ServerComm.ReloadAccount -= ServerCommOnReloadAccount;
            // Focusing the sign-out button takes focus from any text box still being edited; under
            // WPF's default LostFocus trigger, that writes its text into the view model before the
            // values are read below.
            SignOutButton.Focus();
            EditProfile(_vm.Email,
                _vm.FirstName,
                _vm.LastName,
                _vm.Organization,
                _vm.Country,
                _vm.Sector);
        }

        private void Chip_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RootGrid_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps later move and release events on the cropper even if the
            // pointer leaves it.
            Cropper.CaptureMouse();
            Cropper.MouseLeftButtonDownEventHandler(sender, e);
        }

        /// <summary>
        /// Offline clicks are ignored. When avatarText is true, the user first picks an image file;
        /// otherwise the cropper opens on the existing avatar, using the server's original image
        /// when there is one and the local avatar file when there is not. Both cropper outputs are
        /// wired to upload handlers.
        /// </summary>
        private async void Ellipse_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!SystemStatus.IsOnline) return;
            
            var ua = LoginManager.GetCurrentAccount();
            if (ua.avatarText)
            {
                var browse = new OpenFileDialog
                {
                    Title = "Select a picture", Filter = "All images|*.jpg;*.jpeg;*.png|JPEG files (*.jpg;*.jpeg)|*.jpg;*.jpeg|PNG files (*.png)|*.png"
                };
                if (browse.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var cw = new CroppingWindow
                    {
                        Owner = this
                    };
                    cw.SaveCroppedImage += UpdateAvatar;
                    cw.SaveOriginalImage += SaveOriginalImage;
                    cw.Show();
                    cw.SetImage(browse.FileName);
                }
            }
            else
            {
                var cw = new CroppingWindow
                {
                    Owner = this
                };
                cw.SaveCroppedImage += UpdateAvatar;
                cw.SaveOriginalImage += SaveOriginalImage;
                // The window is shown before the await, so it appears at once while the original
                // image downloads.
                cw.Show();
                var avatar = await GetAvatarOriginal(ua.email);
                if (avatar == null)
                {
                    cw.SetImage(LoginManager.GetAvatarImagePath(ua));
                }
                else
                {
                    cw.SetImage(avatar);
                }

            }
            
        }

        /// <summary>
        /// Re-encodes the uncropped image to a temporary PNG and uploads that path as the account's
        /// original avatar.
        /// </summary>
        private void SaveOriginalImage(BitmapImage img)
        {
            BitmapFrame newP = BitmapFrame.Create(img);
            ServerComm.UploadAvatarOriginal(SaveImageToFile(newP), _vm.Email);
        }

        private async System.Threading.Tasks.Task<BitmapImage> GetAvatarOriginal(string uaEmail)
        {
            var avatar = await ServerComm.GetAvatarOriginal(uaEmail);
            return LoadImage(avatar);
        }

        /// <summary>
        /// The upload comes before the refresh, so that RefreshProfile, which prefers the server
        /// avatar when online, can pick up the new image.
        /// </summary>
        private void UpdateAvatar(BitmapFrame newAvatar)
        {
            // Update avatar online
            ServerComm.UploadAvatar(SaveImageToFile(newAvatar), _vm.Email);
            this.Dispatcher.Invoke(() =>
            {
                RefreshProfile(true, true);
            });
        }

        /// <summary>
        /// Writes the frame as a PNG in the temp folder under a name built from the current time,
        /// and returns the full path for upload; the file is not deleted here.
        /// </summary>
        private string SaveImageToFile(BitmapFrame croppedBitmapFrame)
        {
            // Save image to temporary storage
            var imgTemp = Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyyMMddhhmmssfff") + ".png");
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(croppedBitmapFrame));
            using (var fileStream = new System.IO.FileStream(imgTemp, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                encoder.Save(fileStream);
                fileStream.Flush();
                fileStream.Close();
            }

            return imgTemp;
        }

        private void HyperlinkUpgrade_OnClick(object sender, RoutedEventArgs e)
        {
            // The dialog closes first, so whatever the owner opens through OnActivate appears
            // without this window behind it.
            Close();
            OnActivate?.Invoke();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogHostEdit.IsOpen = false;
        }

        private void HyperlinkEdit_OnClick(object sender, RoutedEventArgs e)
        {
            // The edit dialog always opens on its first page.
            _vm.EditAccountPage = ShowPage.Page1;
            DialogHostEdit.IsOpen = true;
        }

        private void HyperlinkChange_OnClick(object sender, RoutedEventArgs e)
        {
            // Resets the billing choice to the current period and closes the edit dialog, so only
            // one dialog host is open at a time.
            _vm.BillingPage = ShowPage.Page1;
            _vm.EditBillingPeriod = _vm.BillingPeriod;
            DialogHostEdit.IsOpen = false;
            DialogHostBillingCycle.IsOpen = true;
        }

        /// <summary>
        /// The server decides the next page: Page9 when its cancellation status returns true,
        /// otherwise Page2.
        /// </summary>
        private async void HyperlinkCancel_OnClick(object sender, RoutedEventArgs e)
        {
            var showReactivation = await ServerComm.GetCancellationStatus(_vm.Email);
            if (showReactivation)
            {
                _vm.EditAccountPage = ShowPage.Page9;
            }
            else
            {
                _vm.EditAccountPage = ShowPage.Page2;
            }
        }
        
        /// <summary>
        /// The view model's Reason picks the subject and body: "change" produces the billing-cycle
        /// message, and any other value produces the cancellation message. The send runs on a
        /// worker thread with an empty last argument.
        /// </summary>
        private async void SendEditEmail()
        {
            var isBillingCycleChange = _vm.Reason == "change";
            var subject = isBillingCycleChange ? "ClassPoint change billing cycle" : "ClassPoint subscription cancellation";
            var body = "Hi, I would like to " + (isBillingCycleChange ? "change billing cycle for my ClassPoint subscription." : "cancel my ClassPoint subscription.");

            await System.Threading.Tasks.Task.Run(() =>
            {
                ServerComm.SendMessage(_vm.Email, subject, body, "");
            });
        }

        private void DialogHostEdit_OnDialogClosing(object sender, DialogClosingEventArgs eventargs)
        {
            // Reset page to first page for DialogHostEdit
            _vm.EditAccountPage = ShowPage.Page1;
        }

        private void HyperlinkReactivateAcc_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.EditAccountPage = ShowPage.Page4;
            DialogHostEdit.IsOpen = true;
        }

        private void BillingButton_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.BillingPage = ShowPage.Page2;
        }
        
        /// <summary>
        /// UpdateChangeBillingCycleDate is async void and returns at its first await, so the date
        /// save and the subscription update below can run at the same time.
        /// </summary>
        private void ChangeBillingPeriod()
        {
            // Update change billing cycle date if the date has not been updated before this
            UpdateChangeBillingCycleDate();

            ServerComm.UpdateSubscription(ServerComm.CycleSubscription,
                AccountData.CurrentAccount.subscriptionId, _vm.EditBillingPeriod);
            
        }

        /// <summary>
        /// Records the date only once: if a date is already stored, nothing happens. Otherwise the
        /// local account is saved before the server is told, and both use separate DateTime.Now
        /// reads.
        /// </summary>
        public async void UpdateChangeBillingCycleDate()
        {
            if (AccountData.CurrentAccount.changeBillingCycleDate != null)
                return;
            await System.Threading.Tasks.Task.Run(() =>
            {
                AccountData.CurrentAccount.changeBillingCycleDate = DateTime.Now;
                LoginManager.SaveCurrentAccount();
                ServerComm.UpdateDate(AccountData.LogInEmail, ServerComm.ChangeBillingCycleDate,
                    DateTime.Now);
            });
            
        }
        
        /// <summary>
        /// Uses the same record-once rule as UpdateChangeBillingCycleDate, but for the date of the
        /// cancellation request.
        /// </summary>
        public async void UpdateRequestCancellationDate()
        {
            if (AccountData.CurrentAccount.requestCancellationDate != null)
                return;
            await System.Threading.Tasks.Task.Run(() =>
            {
                AccountData.CurrentAccount.requestCancellationDate = DateTime.Now;
                LoginManager.SaveCurrentAccount();
                ServerComm.UpdateDate(AccountData.LogInEmail, ServerComm.RequestCancellationDate,
                    DateTime.Now);
            });
        }

        private void HyperlinkResubscribe_OnClick(object sender, RoutedEventArgs e)
        {
            ServerComm.OpenSubscriptionPage();
            // Closes this window once the subscription page has been opened.
            Close();
        }

        private void BillingConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            ChangeBillingPeriod();
            // Page3 is the confirmation shown after the change has been requested.
            _vm.BillingPage = ShowPage.Page3;
        }

        private void BillingOkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogHostBillingCycle.IsOpen = false;
        }

        /// <summary>
        /// Sets Reason to "cancellation", then takes the text of the first checked box from 1 to 5
        /// as the detail. If no box is checked, it returns and stays on the page.
        /// </summary>
        private void CancelConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.Reason = "cancellation";
            // IsChecked is a nullable bool, so the null test covers the indeterminate state before
            // Value is read.
            if (CancelReason_1.IsChecked != null && CancelReason_1.IsChecked.Value)
            {
                _vm.CancelDetail = CancelReason_1.Content.ToString();
            }
            else if (CancelReason_2.IsChecked != null && CancelReason_2.IsChecked.Value)
            {
                _vm.CancelDetail = CancelReason_2.Content.ToString();
            }
            else if (CancelReason_3.IsChecked != null && CancelReason_3.IsChecked.Value)
            {
                _vm.CancelDetail = CancelReason_3.Content.ToString();
            }
            else if (CancelReason_4.IsChecked != null && CancelReason_4.IsChecked.Value)
            {
                _vm.CancelDetail = CancelReason_4.Content.ToString();
            }
            else if (CancelReason_5.IsChecked != null && CancelReason_5.IsChecked.Value)
            {
                _vm.CancelDetail = CancelReason_5.Content.ToString();
            }
            else
            {
                return;
            }

            _vm.EditAccountPage = ShowPage.Page3;
            // Clearing all five boxes after moving to Page3 means the form starts empty the next
            // time it is shown.
            CancelReason_1.IsChecked = false;
            CancelReason_2.IsChecked = false;
            CancelReason_3.IsChecked = false;
            CancelReason_4.IsChecked = false;
            CancelReason_5.IsChecked = false;
            ServerComm.RequestCancellation(_vm.Email, _vm.CancelDetail);
        }

        private void ReactivateConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            _vm.EditAccountPage = ShowPage.Page5;
            // Reactivate and resubscribe send the same request with an empty period argument; they
            // differ in the page they show and in whether the page changes before or after the
            // call.
            ServerComm.UpdateSubscription(ServerComm.ReactivateSubscription, 
                AccountData.CurrentAccount.subscriptionId, "");
        }

        private void ResubConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            ServerComm.UpdateSubscription(ServerComm.ReactivateSubscription,
                AccountData.CurrentAccount.subscriptionId, "");
            
            _vm.EditAccountPage = ShowPage.Page8;
        }

        private void HyperlinkDifferentCard_OnClick(object sender, RoutedEventArgs e)
        {
            // Only closes the edit dialog.
            DialogHostEdit.IsOpen = false;
        }

        private void ResubNextButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Moves the edit dialog on to Page7.
            _vm.EditAccountPage = ShowPage.Page7;
        }
    }
}
