// Stand-in for the PSDK services: fakes that record calls and answer through PsdkEventSystem later.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TabTale.Plugins.PSDK
{
    public class PsdkBanners : IPsdkBanners
    {
        public bool Visible { get; private set; }

        public void Show()
        {
            Visible = true;
        }

        public void Hide()
        {
            Visible = false;
        }
    }

    public class PsdkBilling : IPsdkBilling
    {
        private readonly HashSet<string> owned = new HashSet<string>();
        private readonly Dictionary<string, (bool consumable, string price, string currency, decimal value)> items =
            new Dictionary<string, (bool consumable, string price, string currency, decimal value)>();
        private int purchasesPending;
        private int restoresPending;

        public void Own(string itemId)
        {
            owned.Add(itemId);
        }

        public void AddItem(string itemId, bool consumable, string priceString, string currency, decimal price)
        {
            items[itemId] = (consumable, priceString, currency, price);
        }

        public void InitBilling()
        {
            PsdkEventSystem.Later(events => events.BillingInit(BillerErrors.NO_ERROR));
        }

        public bool IsPurchased(string itemId)
        {
            return owned.Contains(itemId);
        }

        public void PurchaseItem(string itemId)
        {
            purchasesPending++;
            PsdkEventSystem.Later(events =>
            {
                purchasesPending--;
                var code = owned.Contains(itemId) ? PurchaseIAPResultCode.Purchased : PurchaseIAPResultCode.Failed;
                events.Purchased(new PurchaseIAPResult {result = code, purchasedItem = new PurchasedItem {id = itemId}});
            });
        }

        public void RestorePurchases()
        {
            restoresPending++;
            PsdkEventSystem.Later(events =>
            {
                restoresPending--;
                events.Restored(owned.Count > 0);
            });
        }

        public bool IsPurchaseInProgress()
        {
            return purchasesPending > 0;
        }

        public bool IsRestoreInProgress()
        {
            return restoresPending > 0;
        }

        public void ClearTransactions()
        {
        }

        public bool IsConsumable(string itemId)
        {
            return items.TryGetValue(itemId, out var item) && item.consumable;
        }

        public string GetLocalizedPriceString(string itemId)
        {
            return items.TryGetValue(itemId, out var item) ? item.price : string.Empty;
        }

        public string GetISOCurrencySymbol(string itemId)
        {
            return items.TryGetValue(itemId, out var item) ? item.currency : string.Empty;
        }

        public decimal GetPriceInLocalCurrency(string itemId)
        {
            return items.TryGetValue(itemId, out var item) ? item.value : 0m;
        }
    }

    public class PsdkCrashMonitoring : IPsdkCrashMonitoringTool
    {
        private readonly List<string> breadCrumbs = new List<string>();

        public IReadOnlyList<string> BreadCrumbs
        {
            get { return breadCrumbs; }
        }

        public void AddBreadCrumb(string breadCrumb)
        {
            breadCrumbs.Add(breadCrumb);
        }
    }

    public class PsdkRewardedAds : IPsdkRewardedAds
    {
        public bool AdReady { get; set; } = true;
        public bool NextAdUnwatched { get; set; }
        public int ShownCount { get; private set; }

        public bool IsAdReady()
        {
            return AdReady;
        }

        public void ShowAd()
        {
            ShownCount++;
            bool watched = !NextAdUnwatched;
            NextAdUnwatched = false;
            PsdkEventSystem.Later(events => events.RewardedAdClosed(watched));
        }
    }

    public class PsdkRateUs : IPsdkRateUs
    {
        public const string NeverShowKey = "PsdkRateUsNeverShow";
        private readonly List<bool> shows = new List<bool>();

        public IReadOnlyList<bool> Shows
        {
            get { return shows; }
        }

        public void Show(bool userAction)
        {
            shows.Add(userAction);
        }

        public void NeverShow()
        {
            PlayerPrefs.SetInt(NeverShowKey, 1);
        }

        public bool LargeSatisfactionPointReached()
        {
            return PlayerPrefs.GetInt(NeverShowKey, 0) == 0;
        }
    }

    public class PsdkLocationManager : IPsdkLocationManager
    {
        private readonly List<string> reported = new List<string>();
        private readonly List<string> shown = new List<string>();
        private long lastId;
        private bool visible;

        public IReadOnlyList<string> Reported
        {
            get { return reported; }
        }

        public IReadOnlyList<string> Shown
        {
            get { return shown; }
        }

        public void ReportLocation(string location)
        {
            reported.Add(location);
        }

        public bool IsLocationReady(string location)
        {
            return true;
        }

        public long Show(string location)
        {
            long id = ++lastId;
            shown.Add(location);
            visible = true;
            PsdkEventSystem.Later(events =>
            {
                PsdkEventSystem.Later(later =>
                {
                    visible = false;
                    later.Closed(location, id);
                });
                events.Shown(location, id);
            });
            return id;
        }

        public bool IsViewVisible()
        {
            return visible;
        }
    }

    public class PsdkAnalytics : IPsdkAnalytics
    {
        private readonly List<(string name, IDictionary<string, object> data)> events =
            new List<(string name, IDictionary<string, object> data)>();

        public IReadOnlyList<(string name, IDictionary<string, object> data)> Events
        {
            get { return events; }
        }

        public void LogEvent(long targets, string eventName, IDictionary<string, object> eventParams)
        {
            var data = new Dictionary<string, object>(eventParams);
            events.Add((eventName, data));
            Debug.Log("PSDK analytics: " + eventName + " {" +
                      string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value)) + "}");
        }
    }
}
