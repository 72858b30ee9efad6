namespace SlidePlusCore
{
    /// <summary>
    /// The signed-in account of this session, shared by the dialogs and the updater.
    /// </summary>
    public static class AccountData
    {
        public static UserAccount CurrentAccount { get; set; }
        public static string LogInEmail { get; set; } = "";

        /// <summary>
        /// Set when the sign-in dialog hands its email on to activation.
        /// </summary>
        public static bool UseLogInEmail { get; set; }
    }
}
