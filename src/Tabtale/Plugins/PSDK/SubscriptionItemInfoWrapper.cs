/*
 * Exposes a Unity IAP SubscriptionInfo as a SubscriptionItemInfo by holding the instance passed to
 * the constructor and forwarding every call to it. Dates, periods, prices, cycles and strings come
 * back unchanged. The six state checks (auto-renewing, cancelled, expired, free trial,
 * introductory period, subscribed) instead pass the store's tri-state Result through one private
 * converter, so callers see SubscriptionItemInfoResult and never the IAP enum.
 */
using System;
using UnityEngine.Purchasing;

namespace TabTale.Plugins.PSDK
{
    public class SubscriptionItemInfoWrapper : SubscriptionItemInfo
    {
        /// <summary>
        /// Assigned only in the constructor and dereferenced by every public method, so a null
        /// argument is not caught at construction but throws a NullReferenceException on the first
        /// call.
        /// </summary>
        private SubscriptionInfo _subscriptionInfo;

        public SubscriptionItemInfoWrapper(SubscriptionInfo subscriptionInfo)
        {
            _subscriptionInfo = subscriptionInfo;
        }

        /// <summary>
        /// The plain getters add no caching or conversion, so each call reflects whatever the
        /// wrapped instance reports at that moment.
        /// </summary>
        public DateTime getCancelDate()
        {
            return _subscriptionInfo.getCancelDate();
        }

        public DateTime getExpireDate()
        {
            return _subscriptionInfo.getExpireDate();
        }

        public TimeSpan getFreeTrialPeriod()
        {
            return _subscriptionInfo.getFreeTrialPeriod();
        }

        public string getFreeTrialPeriodString()
        {
            return _subscriptionInfo.getFreeTrialPeriodString();
        }

        public string getIntroductoryPrice()
        {
            return _subscriptionInfo.getIntroductoryPrice();
        }

        public TimeSpan getIntroductoryPricePeriod()
        {
            return _subscriptionInfo.getIntroductoryPricePeriod();
        }

        public long getIntroductoryPricePeriodCycles()
        {
            return _subscriptionInfo.getIntroductoryPricePeriodCycles();
        }

        public string getProductId()
        {
            return _subscriptionInfo.getProductId();
        }

        public DateTime getPurchaseDate()
        {
            return _subscriptionInfo.getPurchaseDate();
        }

        public TimeSpan getRemainingTime()
        {
            return _subscriptionInfo.getRemainingTime();
        }

        public string getSkuDetails()
        {
            return _subscriptionInfo.getSkuDetails();
        }

        public string getSubscriptionInfoJsonString()
        {
            return _subscriptionInfo.getSubscriptionInfoJsonString();
        }

        public TimeSpan getSubscriptionPeriod()
        {
            return _subscriptionInfo.getSubscriptionPeriod();
        }

        /// <summary>
        /// Each state check returns the converted value, so only the three named outcomes reach
        /// callers.
        /// </summary>
        public SubscriptionItemInfoResult isAutoRenewing()
        {
            return ConvertSubsubscriptionInfo(_subscriptionInfo.isAutoRenewing());
        }

        public SubscriptionItemInfoResult isCancelled()
        {
            return ConvertSubsubscriptionInfo(_subscriptionInfo.isCancelled());
        }

        public SubscriptionItemInfoResult isExpired()
        {
            return ConvertSubsubscriptionInfo(_subscriptionInfo.isExpired());
        }

        public SubscriptionItemInfoResult isFreeTrial()
        {
            return ConvertSubsubscriptionInfo(_subscriptionInfo.isFreeTrial());
        }

        public SubscriptionItemInfoResult isIntroductoryPricePeriod()
        {
            return ConvertSubsubscriptionInfo(_subscriptionInfo.isIntroductoryPricePeriod());
        }

        public SubscriptionItemInfoResult isSubscribed()
        {
            return ConvertSubsubscriptionInfo(_subscriptionInfo.isSubscribed());
        }

        /// <summary>
        /// Maps each Result member to the same-named SubscriptionItemInfoResult member: Result.True
        /// gives True, Result.False gives False, and Result.Unsupported gives Unsupported.
        /// </summary>
        private SubscriptionItemInfoResult ConvertSubsubscriptionInfo(Result result)
        {
            // Starting from Unsupported means any Result value outside the three cases, such as an
            // integer cast to the enum, still yields a defined answer.
            SubscriptionItemInfoResult item = SubscriptionItemInfoResult.Unsupported;

            switch ( result )
            {
                case Result.False:
                    item = SubscriptionItemInfoResult.False;
                    break;

                case Result.True:
                    item = SubscriptionItemInfoResult.True;
                    break;

                case Result.Unsupported:
                    item = SubscriptionItemInfoResult.Unsupported;
                    break;

                // Leaves the initial Unsupported in place.
                default:
                    break;
            }

            return item;
        }
    }

}
