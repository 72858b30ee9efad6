namespace SlidePlusCore.Views
{
    /// <summary>
    /// Where the free-plan notice was opened from.
    /// </summary>
    public enum NotificationOrigin
    {
        Startup,
        Feature
    }

    public enum TrialState
    {
        BeforeTrial,
        AfterTrial
    }
}
