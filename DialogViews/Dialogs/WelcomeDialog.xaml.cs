using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SlidePlusCore;
using SlidePlusCore.Comm;

namespace DialogViews.Dialogs;

/// <summary>
///     Interaction logic for WelcomeDialog.xaml
/// </summary>
public partial class WelcomeDialog : Window
{
    private bool _disableThis;

    public WelcomeDialog()
    {
        InitializeComponent();
    }

    private void ButtonInfo_OnClick(object sender, RoutedEventArgs e)
    {
        Process.Start("https://vendor.example/resources");
    }

    private void CheckBoxDisable_OnClick(object sender, RoutedEventArgs e)
    {
        // IsChecked is nullable; only a definite tick counts as opting out.
        _disableThis = CheckBoxDisable.IsChecked == true;
    }

    private void WelcomeDialog_OnLoaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// The box may be toggled many times. Only its state at close matters, and nothing is sent when
    /// it is unticked.
    /// </summary>
    private void WelcomeDialog_OnClosing(object? sender, CancelEventArgs e)
    {
        // Save option to server so that it know users don't need next time
        if (_disableThis) ServerComm.DisableWelcomeDialog(AccountData.LogInEmail);
    }
}
