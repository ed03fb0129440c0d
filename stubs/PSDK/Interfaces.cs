// Stand-in for the PSDK service interfaces and subscription types the game implements or calls.
using System;
using System.Collections.Generic;

namespace TabTale.Plugins.PSDK
{
    public interface IPsdkService
    {
        void psdkStartedEvent();
    }

    public interface IPsdkAppsFlyer
    {
        void ReportPurchase(string price, string currency);
        IPsdkAppsFlyer GetImplementation();
    }

    public interface IPsdkBanners
    {
        void Show();
        void Hide();
    }

    public interface IPsdkBilling
    {
        void InitBilling();
        bool IsPurchased(string itemId);
        void PurchaseItem(string itemId);
        void RestorePurchases();
        bool IsPurchaseInProgress();
        bool IsRestoreInProgress();
        void ClearTransactions();
        bool IsConsumable(string itemId);
        string GetLocalizedPriceString(string itemId);
        string GetISOCurrencySymbol(string itemId);
        decimal GetPriceInLocalCurrency(string itemId);
    }

    public interface IPsdkCrashMonitoringTool
    {
        void AddBreadCrumb(string breadCrumb);
    }

    public interface IPsdkRewardedAds
    {
        bool IsAdReady();
        void ShowAd();
    }

    public interface IPsdkRateUs
    {
        void Show(bool userAction);
        void NeverShow();
        bool LargeSatisfactionPointReached();
    }

    public interface IPsdkLocationManager
    {
        void ReportLocation(string location);
        bool IsLocationReady(string location);
        long Show(string location);
        bool IsViewVisible();
    }

    public interface IPsdkAnalytics
    {
        void LogEvent(long targets, string eventName, IDictionary<string, object> eventParams);
    }

    public enum SubscriptionItemInfoResult
    {
        True,
        False,
        Unsupported
    }

    public interface SubscriptionItemInfo
    {
        string getProductId();
        DateTime getPurchaseDate();
        DateTime getExpireDate();
        DateTime getCancelDate();
        TimeSpan getRemainingTime();
        TimeSpan getSubscriptionPeriod();
        TimeSpan getFreeTrialPeriod();
        string getFreeTrialPeriodString();
        string getIntroductoryPrice();
        TimeSpan getIntroductoryPricePeriod();
        long getIntroductoryPricePeriodCycles();
        string getSkuDetails();
        string getSubscriptionInfoJsonString();
        SubscriptionItemInfoResult isSubscribed();
        SubscriptionItemInfoResult isExpired();
        SubscriptionItemInfoResult isCancelled();
        SubscriptionItemInfoResult isAutoRenewing();
        SubscriptionItemInfoResult isFreeTrial();
        SubscriptionItemInfoResult isIntroductoryPricePeriod();
    }
}
