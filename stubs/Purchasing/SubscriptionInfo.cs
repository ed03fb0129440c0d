// Stand-in for Unity IAP's SubscriptionInfo: answers from the values it is built with, against DateTime.Now.
using System;

namespace UnityEngine.Purchasing
{
    public enum Result
    {
        True,
        False,
        Unsupported
    }

    public class SubscriptionInfo
    {
        private readonly string productId;
        private readonly DateTime purchaseDate;
        private readonly TimeSpan period;
        private readonly DateTime? cancelDate;
        private readonly TimeSpan freeTrialPeriod;
        private readonly string introductoryPrice;
        private readonly TimeSpan introductoryPricePeriod;
        private readonly long introductoryPriceCycles;

        /// <summary>
        /// Built directly from these values here, whereas the Unity IAP class is built from store
        /// receipt and SKU data.
        /// </summary>
        public SubscriptionInfo(string productId, DateTime purchaseDate, TimeSpan subscriptionPeriod,
            DateTime? cancelDate = null, TimeSpan freeTrialPeriod = default(TimeSpan), string introductoryPrice = null,
            TimeSpan introductoryPricePeriod = default(TimeSpan), long introductoryPricePeriodCycles = 0)
        {
            this.productId = productId;
            this.purchaseDate = purchaseDate;
            period = subscriptionPeriod;
            this.cancelDate = cancelDate;
            this.freeTrialPeriod = freeTrialPeriod;
            this.introductoryPrice = introductoryPrice;
            this.introductoryPricePeriod = introductoryPricePeriod;
            introductoryPriceCycles = introductoryPricePeriodCycles;
        }

        public string getProductId()
        {
            return productId;
        }

        public DateTime getPurchaseDate()
        {
            return purchaseDate;
        }

        public DateTime getCancelDate()
        {
            return cancelDate ?? default(DateTime);
        }

        public TimeSpan getSubscriptionPeriod()
        {
            return period;
        }

        public TimeSpan getFreeTrialPeriod()
        {
            return freeTrialPeriod;
        }

        public string getFreeTrialPeriodString()
        {
            return Iso(freeTrialPeriod);
        }

        public string getIntroductoryPrice()
        {
            return introductoryPrice ?? string.Empty;
        }

        public TimeSpan getIntroductoryPricePeriod()
        {
            return introductoryPricePeriod;
        }

        public long getIntroductoryPricePeriodCycles()
        {
            return introductoryPriceCycles;
        }

        public DateTime getExpireDate()
        {
            // Expiry is the end of the period that holds the cancel date or now. For example, a
            // purchase on day 0 with a 30-day period, checked on day 45, gives 45/30 + 1 = 2
            // periods, so it expires on day 60.
            DateTime limit = cancelDate ?? DateTime.Now;
            long periods = period > TimeSpan.Zero && limit >= purchaseDate ? (limit - purchaseDate).Ticks / period.Ticks + 1 : 1;
            return purchaseDate + TimeSpan.FromTicks(period.Ticks * periods);
        }

        public TimeSpan getRemainingTime()
        {
            TimeSpan left = getExpireDate() - DateTime.Now;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }

        public Result isSubscribed()
        {
            return From(DateTime.Now < getExpireDate());
        }

        public Result isExpired()
        {
            return From(DateTime.Now >= getExpireDate());
        }

        public Result isCancelled()
        {
            return From(cancelDate.HasValue);
        }

        public Result isAutoRenewing()
        {
            return From(!cancelDate.HasValue);
        }

        public Result isFreeTrial()
        {
            return From(DateTime.Now < purchaseDate + freeTrialPeriod);
        }

        public Result isIntroductoryPricePeriod()
        {
            if (introductoryPrice == null)
                return Result.Unsupported;
            return From(DateTime.Now < purchaseDate + TimeSpan.FromTicks(introductoryPricePeriod.Ticks * introductoryPriceCycles));
        }

        public string getSkuDetails()
        {
            return "{\"productId\":\"" + productId + "\",\"subscriptionPeriod\":\"" + Iso(period) +
                   "\",\"freeTrialPeriod\":\"" + Iso(freeTrialPeriod) + "\",\"introductoryPrice\":\"" + getIntroductoryPrice() +
                   "\",\"introductoryPricePeriod\":\"" + Iso(introductoryPricePeriod) +
                   "\",\"introductoryPriceCycles\":" + introductoryPriceCycles + "}";
        }

        public string getSubscriptionInfoJsonString()
        {
            return "{\"productId\":\"" + productId + "\",\"purchaseDate\":\"" + purchaseDate.ToString("o") +
                   "\",\"expireDate\":\"" + getExpireDate().ToString("o") + "\",\"isSubscribed\":\"" + isSubscribed() +
                   "\",\"isCancelled\":\"" + isCancelled() + "\",\"isFreeTrial\":\"" + isFreeTrial() +
                   "\",\"isAutoRenewing\":\"" + isAutoRenewing() + "\"}";
        }

        private static Result From(bool value)
        {
            return value ? Result.True : Result.False;
        }

        private static string Iso(TimeSpan span)
        {
            return span > TimeSpan.Zero ? "P" + (int)span.TotalDays + "D" : string.Empty;
        }
    }
}
