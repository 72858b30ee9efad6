/*
 * Holds the state that ProfileDialog binds to: account status flags, billing details, personal
 * fields, the avatar and which page each section shows. Every setter stores its value and raises
 * PropertyChanged through OnPropertyChanged, even when the value is unchanged. Country is the one
 * setter with a side effect: it also raises RefreshData unless Initializing is true. Code that
 * fills the model from stored data therefore sets Initializing first, assigns the fields, then
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using DialogViews.Annotations;
using SlidePlusCore;

namespace DialogViews.Dialogs;

/// <summary>
/// Nine page selectors that EditAccountPage and BillingPage hold to choose which page a section
/// shows.
/// </summary>
public enum ShowPage
{
    Page1,
    Page2,
    Page3,
    Page4,
    Page5,
    Page6,
    Page7,
    Page8,
    Page9
}

/// <summary>
/// What ProfileDialog shows. A country chosen by the user, not set while Initializing, raises
/// RefreshData so the profile is saved.
/// </summary>
public class ProfileViewModel : INotifyPropertyChanged
{
    private AccountStatus _accountStatus;
    private int _daysLeft;
    private bool _isFree;
    private bool _isPaid;
    private bool _isOrg;
    private bool _isSubscription;
    private bool _isSubscriptionCancelled;
    private bool _isStandard;
    private string _expireDate;
    private string _billingDate;
    private string _billingPeriod;
    private string _editBillingPeriod;
    /// <summary>
    /// Backs Initializing, which holds back RefreshData while Country is being filled in.
    /// </summary>
    private bool _initializing;
    private string _email;
    private string _firstName;
    private string _lastName;
    private string _organization;
    private string _country;
    private string _sector;
    private object _profileImage;
    private ShowPage _editAccountPage;
    private ShowPage _billingPage;

    /// <summary>
    /// Raised after Country changes, but only while Initializing is false.
    /// </summary>
    public event Action RefreshData;

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// The English names of the countries that this machine's cultures know.
    /// </summary>
    public List<string> Countries { get; } = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
        .Where(c => c.Name.Split('-').Last().Length == 2)
        .Select(c => new RegionInfo(c.Name).EnglishName).Distinct().OrderBy(n => n).ToList();

    /// <summary>
    /// The two choices for the billing period fields.
    /// </summary>
    public List<string> BillingPeriods { get; } = new List<string> { "monthly", "yearly" };

    /// <summary>
    /// Reason and CancelDetail are auto-properties, so setting them raises no PropertyChanged and a
    /// binding will not see changes made in code.
    /// </summary>
    public string Reason { get; set; }
    public string CancelDetail { get; set; }

    public AccountStatus AccountStatus
    {
        get => _accountStatus;
        set
        {
            _accountStatus = value;
            OnPropertyChanged();
        }
    }

    public int DaysLeft
    {
        get => _daysLeft;
        set
        {
            _daysLeft = value;
            OnPropertyChanged();
        }
    }

    public bool IsFree
    {
        get => _isFree;
        set
        {
            _isFree = value;
            OnPropertyChanged();
        }
    }

    public bool IsPaid
    {
        get => _isPaid;
        set
        {
            _isPaid = value;
            OnPropertyChanged();
        }
    }

    public bool IsOrg
    {
        get => _isOrg;
        set
        {
            _isOrg = value;
            OnPropertyChanged();
        }
    }

    public bool IsSubscription
    {
        get => _isSubscription;
        set
        {
            _isSubscription = value;
            OnPropertyChanged();
        }
    }

    public bool IsSubscriptionCancelled
    {
        get => _isSubscriptionCancelled;
        set
        {
            _isSubscriptionCancelled = value;
            OnPropertyChanged();
        }
    }

    public bool IsStandard
    {
        get => _isStandard;
        set
        {
            _isStandard = value;
            OnPropertyChanged();
        }
    }

    public string ExpireDate
    {
        get => _expireDate;
        set
        {
            _expireDate = value;
            OnPropertyChanged();
        }
    }

    public string BillingDate
    {
        get => _billingDate;
        set
        {
            _billingDate = value;
            OnPropertyChanged();
        }
    }

    public string BillingPeriod
    {
        get => _billingPeriod;
        set
        {
            _billingPeriod = value;
            OnPropertyChanged();
        }
    }

    public string EditBillingPeriod
    {
        get => _editBillingPeriod;
        set
        {
            _editBillingPeriod = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// While this is true, assigning Country only notifies bindings. Set it true before loading the
    /// fields and false afterwards, or loading a country would raise RefreshData as if the user had
    /// picked one.
    /// </summary>
    public bool Initializing
    {
        get => _initializing;
        set
        {
            _initializing = value;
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

    public string Country
    {
        get => _country;
        set
        {
            _country = value;
            OnPropertyChanged();
            // The check runs after the notification, so bindings always update. For example, with
            // Initializing false, choosing the same country twice raises RefreshData twice,
            // because nothing compares the old and new values.
            if (!Initializing) RefreshData?.Invoke();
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

    /// <summary>
    /// The avatar, a BitmapImage.
    /// </summary>
    public object ProfileImage
    {
        get => _profileImage;
        set
        {
            _profileImage = value;
            OnPropertyChanged();
        }
    }

    public ShowPage EditAccountPage
    {
        get => _editAccountPage;
        set
        {
            _editAccountPage = value;
            OnPropertyChanged();
        }
    }

    public ShowPage BillingPage
    {
        get => _billingPage;
        set
        {
            _billingPage = value;
            OnPropertyChanged();
        }
    }

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // CallerMemberName fills in the calling setter's name, so the Country setter raises
        // "Country". The null check makes a call with no listeners a no-op.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
