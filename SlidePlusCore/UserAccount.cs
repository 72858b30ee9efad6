using System;

namespace SlidePlusCore
{
    public enum AccountStatus
    {
        Free,
        Trial,
        Paid,
        ExpiredPaidNotRenewed
    }

    /// <summary>
    /// An account as the account server sends it; the field names are its JSON keys.
    /// </summary>
    public class UserAccount
    {
        public string email;
        public string name;
        public string lastname;
        public string organization;
        public string country;
        public string sector;
        /// <summary>
        /// True while the avatar is the initials the server draws, before a picture is uploaded.
        /// </summary>
        public bool avatarText;
        public bool isTrial;
        public DateTime trialEndDate;
        /// <summary>
        /// "free", "standard" or "premium".
        /// </summary>
        public string plan;
        /// <summary>
        /// How a paid plan is held: "subscription", "organization" or "key".
        /// </summary>
        public string planType;
        public DateTime planExpiryDate;
        public DateTime nextBillingDate;
        public string billingPeriod;
        public bool isSubscriptionCancelled;
        public string subscriptionId;
        public DateTime? changeBillingCycleDate;
        public DateTime? requestCancellationDate;

        /// <summary>
        /// A running trial counts first; a free plan or a paid plan past its expiry day is Free; a
        /// cancelled subscription runs to its expiry day without renewal.
        /// </summary>
        public AccountStatus SimpleStatus()
        {
            if (isTrial && trialEndDate.EndOfDay() >= DateTime.Now) return AccountStatus.Trial;
            if (string.IsNullOrEmpty(plan) || plan == "free" || planExpiryDate.EndOfDay() < DateTime.Now) return AccountStatus.Free;
            if (IsSubscription() && isSubscriptionCancelled) return AccountStatus.ExpiredPaidNotRenewed;
            return AccountStatus.Paid;
        }

        public bool IsFree() => SimpleStatus() == AccountStatus.Free;

        public bool IsOrg() => planType == "organization";

        public bool IsSubscription() => planType == "subscription";

        public bool IsStandard() => plan == "standard";
    }

    public static class DateTimeExtensions
    {
        public static DateTime EndOfDay(this DateTime date) => date.Date.AddDays(1).AddTicks(-1);

        public static string ToReadable(this DateTime date) => date.ToString("d MMMM yyyy");
    }
}
