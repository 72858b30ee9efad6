/*
 * Keeps four step flags for binding, where setting any one to true clears the other three through
 * their own setters, and every assignment is announced through PropertyChanged. Setting a flag to
 * false clears only that flag, so all four can end up false.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DialogViews.Annotations;

namespace DialogViews.Dialogs;

/// <summary>
/// Tracks which guided-setup step is active. Turning a step on switches off the other steps.
/// </summary>
public class StepViewModel : INotifyPropertyChanged
{
    private bool _step1;

    private bool _step2;

    private bool _step3;

    private bool _step4;

    public StepViewModel()
    {
        // The fields start false, so this makes step 1 the starting step; no handler can be
        // attached yet, so its notifications reach no one.
        Step1 = true;
    }

    public bool Step1
    {
        get => _step1;
        set
        {
            _step1 = value;
            if (value)
            {
                // Clearing goes through the setters so each cleared flag raises its own
                // notification; false never cascades, so there is only one level of nesting.
                Step2 = false;
                Step3 = false;
                Step4 = false;
            }

            // Raised on every assignment, even an unchanged value, and after the cleared steps.
            // For example, Step1 = true raises Step2, Step3, Step4, then Step1.
            OnPropertyChanged(nameof(Step1));
        }
    }

    public bool Step2
    {
        get => _step2;
        set
        {
            _step2 = value;
            if (value)
            {
                Step1 = false;
                Step3 = false;
                Step4 = false;
            }

            OnPropertyChanged(nameof(Step2));
        }
    }

    public bool Step3
    {
        get => _step3;
        set
        {
            _step3 = value;
            if (value)
            {
                Step1 = false;
                Step2 = false;
                Step4 = false;
            }

            OnPropertyChanged(nameof(Step3));
        }
    }

    public bool Step4
    {
        get => _step4;
        set
        {
            _step4 = value;
            if (value)
            {
                Step1 = false;
                Step2 = false;
                Step3 = false;
            }

            OnPropertyChanged(nameof(Step4));
        }
    }


    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
