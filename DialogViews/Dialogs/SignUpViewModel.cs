/*
 * Holds the sign-up fields that SignUpDialog collects step by step, on top of what StepViewModel
 * provides. Each setter stores its value and calls the inherited OnPropertyChanged, even when the
 * value is unchanged, so a binding sees every assignment. Unlike ProfileViewModel, assigning
 * Country has no side effect.
 */
namespace DialogViews.Dialogs;

/// <summary>
/// What SignUpDialog asks for, step by step.
/// </summary>
public class SignUpViewModel : StepViewModel
{
    private string _firstName;
    private string _lastName;
    private string _organization;
    private string _sector;
    private string _country;
    private string _email;
    /// <summary>
    /// Kept as a plain string like the other fields and raises a change notification just like
    /// them.
    /// </summary>
    private string _password;
    private string _code;

    public string FirstName
    {
        get => _firstName;
        set
        {
            _firstName = value;
            OnPropertyChanged();
        }
    }

    public string LastName
    {
        get => _lastName;
        set
        {
            _lastName = value;
            OnPropertyChanged();
        }
    }

    public string Organization
    {
        get => _organization;
        set
        {
            _organization = value;
            OnPropertyChanged();
        }
    }

    public string Sector
    {
        get => _sector;
        set
        {
            _sector = value;
            OnPropertyChanged();
        }
    }

    public string Country
    {
        get => _country;
        set
        {
            _country = value;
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

    public string Code
    {
        get => _code;
        set
        {
            _code = value;
            OnPropertyChanged();
        }
    }
}
