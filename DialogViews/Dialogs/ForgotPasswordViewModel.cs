using System.ComponentModel;
using System.Text.RegularExpressions;

namespace DialogViews.Dialogs;

/// <summary>
/// What ForgotPassword asks for, step by step. An Email that is not an address is reported through
/// IDataErrorInfo, which the email box validates against.
/// </summary>
public class ForgotPasswordViewModel : StepViewModel, IDataErrorInfo
{
    private string _firstName;
    private string _email;
    private string _password;
    private string _confirmPassword;

    public ForgotPasswordViewModel(string firstName)
    {
        _firstName = firstName;
    }

    public string FirstName
    {
        get => _firstName;
        set
        {
            _firstName = value;
            OnPropertyChanged();
        }
    }

    public string Email
    {
        get => _email;
        set
        {
            _email = value;
            OnPropertyChanged();
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            _password = value;
            OnPropertyChanged();
        }
    }

    public string ConfirmPassword
    {
        get => _confirmPassword;
        set
        {
            _confirmPassword = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// An empty new password never matches.
    /// </summary>
    public bool PasswordsMatch() => !string.IsNullOrEmpty(Password) && Password == ConfirmPassword;

    public string this[string columnName] =>
        columnName == nameof(Email) && !Regex.IsMatch(Email?.Trim() ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$")
            ? "Please enter a valid email address."
            : null;

    public string Error => this[nameof(Email)];
}
