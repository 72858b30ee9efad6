namespace SlidePlusCore
{
    /// <summary>
    /// The signed-in account of this session, shared by the dialogs and the updater.
    /// </summary>
    public static class AccountData
    {
        public static string LogInEmail { get; set; } = "";
    }
}
