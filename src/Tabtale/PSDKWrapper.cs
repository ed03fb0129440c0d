/*
 * Wraps the PSDK plugin behind one lazily created component that persists across scenes: ads,
 * interstitial locations, rewarded video, billing, rate-us prompts and crash breadcrumbs. Setup
 * must run first: it starts the PSDK, subscribes the wrapper's handlers to PsdkEventSystem events
 * and returns a promise that resolves once the SDK reports ready. Each request that waits on the
 * SDK creates a promise, stores it in a field and returns it. The matching event handler resolves
 * it later, or it resolves at once when a precondition fails. Each field holds only the latest
 * request, so a new call replaces the earlier promise.
 */
using System;
using TabTale.Plugins.PSDK;
using RSG;
using UnityEngine;
using UnityEngine.Purchasing;
using TabTale;

namespace Tabtale
{
    public class PSDKWrapper : MonoBehaviour
    {
        /// <summary>
        /// Member names reach the location manager as strings via ToString, so renaming a member
        /// changes the location name the SDK receives.
        /// </summary>
        public enum PSDKLocation
        {
            sceneTransitions,
            sessionStart,
            moreApps,
            moreAppsInThisSeries,
            backToMainMenu,
            replayLevel,
            preLevel,
            postLevel,
            fail,
            retry,
            inScene,
            achievementWon
        }

        private static PSDKWrapper _instance;

        /// <summary>
        /// Tracks one rewarded video request at a time: ShowRV replaces it and HandleRvResult
        /// resolves it.
        /// </summary>
        private Promise<bool> _showRVPromise;
        /// <summary>
        /// When set, rewarded videos succeed without being shown, and in debug builds interstitial
        /// locations fail at once. SetDebugMode also uses it to hide banners.
        /// </summary>
        public static bool DebugDisableAd = false;


        private NetworkCheck networkCheck;
        private Promise<PurchaseResult> _purchasePromise;
        private Promise<bool> _showLocationPromise;

        /// <summary>
        /// Stores the flag even before the PSDK is ready, but changes banners only once IsPsdkReady
        /// is true: turning the flag on hides them, turning it off shows them.
        /// </summary>
        public static void SetDebugMode(bool value)
        {
            DebugDisableAd = value;
            if (!Instance.IsPsdkReady)
                return;

            if (DebugDisableAd)
            {
                var bannersService = PSDKMgr.Instance.GetBannersService();
                if (bannersService == null)
                    return;
                bannersService.Hide();
            }
            else
            {
                var bannersService = PSDKMgr.Instance.GetBannersService();
                if (bannersService == null)
                    return;
                bannersService.Show();
            }
        }

        /// <summary>
        /// Created on first access, Setup included, together with a NetworkCheck on the same
        /// GameObject. DontDestroyOnLoad keeps both across scene loads.
        /// </summary>
        public static PSDKWrapper Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("PSDK_Wrapper");
                    _instance = go.AddComponent<PSDKWrapper>();
                    _instance.networkCheck = go.AddComponent<NetworkCheck>();
                    DontDestroyOnLoad(go);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Stays false until the billing init event reports NO_ERROR.
        /// </summary>
        public bool IsBillingReady { get; private set; }

        public bool IsPsdkReady { get; private set; }

        /// <summary>
        /// Call once at startup, before the other members. The returned promise stays pending until
        /// onPsdkReady fires.
        /// </summary>
        public static IPromise Setup()
        {
            Promise.UnhandledException += PromiseOnUnhandledException;

            var psdk_setup_promise = new Promise();

            PSDKMgr.Instance.Setup();

            // The IsPsdkReady check makes the handler act only on the first ready event, and the
            // state check stops the promise from being resolved twice.
            PsdkSingleton<PsdkEventSystem>.Instance.onPsdkReady += () =>
            {
                if (!Instance.IsPsdkReady)
                {
                    Instance.IsPsdkReady = true;

                    if (psdk_setup_promise != null && psdk_setup_promise.CurState == PromiseState.Pending)
                        psdk_setup_promise.Resolve();
                }
            };

            var billing = PSDKMgr.Instance.GetBilling();
            if (billing != null)
            {
                Instance.IsBillingReady = false;
                PsdkSingleton<PsdkEventSystem>.Instance.onBillingPurchased +=
                    Instance.PsdkEvents_BillingPurchaseComplete;
                PsdkSingleton<PsdkEventSystem>.Instance.onBillingPurchaseRestored +=
                    Instance.PsdkEvents_BillingPurchaseRestored;
                // OnBillingReady is raised with true only when initialization returned NO_ERROR;
                // otherwise it gets false.
                PsdkSingleton<PsdkEventSystem>.Instance.onBillingInit += (error) =>
                {
                    Instance.IsBillingReady = error == BillerErrors.NO_ERROR;
                    OnBillingReady.Invoke(Instance.IsBillingReady);
                };
                billing.InitBilling();
            }


            // Closed and failed events resolve the pending location promise; the rewarded-ad close
            // event resolves the pending rewarded-video promise.
            PsdkSingleton<PsdkEventSystem>.Instance.onClosedEvent += Instance.PsdkEvents_onLocationClosed;
            PsdkSingleton<PsdkEventSystem>.Instance.onShownEvent += (location, attr) =>
            {
                Debug.Log("On Location Shown: " + location);
            };
            PsdkSingleton<PsdkEventSystem>.Instance.onShownFailedEvent += Instance.PsdkEvents_onLocationFailedEvent;
            PsdkSingleton<PsdkEventSystem>.Instance.onRewardedAdDidClosedWithResultEvent +=
                Instance.HandleRvResult;
            // Every resume from the background calls AppIsReady again.
            PsdkSingleton<PsdkEventSystem>.Instance.onResumeEvent +=
                Instance.PsdkEvent_onResumed;

            return psdk_setup_promise;
        }

        private static void PromiseOnUnhandledException(object sender, ExceptionEventArgs e)
        {
            Debug.LogException(e.Exception);
        }

        private void PsdkEvent_onResumed(AppLifeCycleResumeState obj)
        {
            AppIsReady();
        }

        public static void AppIsReady()
        {
            PSDKMgr.Instance.AppIsReady();
        }

        public void AddBreadCrumb(string breadCrumb)
        {
            var crashService = PSDKMgr.Instance.GetCrashMonitoringToolService();
            if (crashService == null)
                return;
            crashService.AddBreadCrumb(breadCrumb);
        }

        /// <summary>
        /// Checks IsPsdkReady before touching the service, and checks the service for null before
        /// asking IsAdReady.
        /// </summary>
        public bool IsRVReady()
        {
            if (DebugDisableAd)
                return true;

            return IsPsdkReady && PSDKMgr.Instance.GetRewardedAdsService() != null &&
                   PSDKMgr.Instance.GetRewardedAdsService().IsAdReady();
        }

        /// <summary>
        /// Resolves false at once when no ad is ready. Otherwise the promise stays pending until
        /// HandleRvResult gets the ad's close result. Unlike ShowLocation, the debug flag here does
        /// not depend on a debug build.
        /// </summary>
        public IPromise<bool> ShowRV()
        {
            _showRVPromise = new Promise<bool>();

            if (DebugDisableAd)
            {
                _showRVPromise.Resolve(true);
                return _showRVPromise;
            }

            if (!IsRVReady())
                _showRVPromise.Resolve(false);
            else
                PSDKMgr.Instance.GetRewardedAdsService().ShowAd();
            return _showRVPromise;
        }

        /// <summary>
        /// A result that arrives with no pending request is only logged.
        /// </summary>
        private void HandleRvResult(bool success)
        {
            if (_showRVPromise != null && _showRVPromise.CurState == PromiseState.Pending)
                _showRVPromise.Resolve(success);
            else
                Debug.LogWarning("get rv result, promise is null!");
        }

        public void RequestRateUsNeverShow()
        { 
            IPsdkRateUs provider = PSDKMgr.Instance.GetRateUs();
            if (provider == null)
                return;
            provider.NeverShow();
        }

        public void RequestRateUs(bool userAction)
        {
            IPsdkRateUs provider = PSDKMgr.Instance.GetRateUs();
            if (provider == null)
                return;
            provider.Show(userAction);
        }

        /// <summary>
        /// Without a rate-us provider this returns true only in the macOS editor, and false
        /// everywhere else.
        /// </summary>
        public bool RequestRateUsLargeSatisfactionPoint()
        {
            IPsdkRateUs provider = PSDKMgr.Instance.GetRateUs();
            if (provider == null)
            {
                if (Application.platform == RuntimePlatform.OSXEditor)
                    return true;
                return false;
            }

            return provider.LargeSatisfactionPointReached();
        }

        /// <summary>
        /// Both events start with an empty handler, so they can be invoked without a null check.
        /// </summary>
        public static event System.Action<bool> BlockTouchesEvent = (bool b) => { };
        public static event System.Action<bool> OnBillingReady = (bool b) => { };

        /// <summary>
        /// Fails at once with success false when offline or when billing is absent; the no-internet
        /// message is optional. Otherwise the result arrives later through
        /// PsdkEvents_BillingPurchaseRestored. Shares _purchasePromise with PurchaseItem.
        /// </summary>
        public IPromise<PurchaseResult> RequestRestorePurchases(bool raise_not_internet_event = true)
        {
            _purchasePromise = new Promise<PurchaseResult>();

            if (!networkCheck.HasInternetConnection())
            {
                _purchasePromise.Resolve(new PurchaseResult {success = false});

                if(raise_not_internet_event)
                    networkCheck.ShowNoInternetConnectionMessage();

                return _purchasePromise;
            }

            Debug.Log("PSDK Wrapper::Requesting Restore Purchase");
            if (PSDKMgr.Instance.GetBilling() == null)
            {
                Debug.Log("PSDK Wrapper::Billing Services::Null");
                _purchasePromise.Resolve(new PurchaseResult {success = false});
                return _purchasePromise;
            }

            Debug.Log("PSDK Wrapper::Restoring Purchases");
            PSDKMgr.Instance.GetBilling().RestorePurchases();
            return _purchasePromise;
        }

        /// <summary>
        /// Calls are compiled out unless UNITY_EDITOR is defined. It simulates a successful restore
        /// for the pending request.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        void ForceRestore()
        {
            PsdkEvents_BillingPurchaseRestored(true);
        }

        public bool IsRetoreInProgress()
        {
            return PSDKMgr.Instance.GetBilling() != null && PSDKMgr.Instance.GetBilling().IsRestoreInProgress();
        }

        /// <summary>
        /// Ignores results when no restore or purchase promise is pending.
        /// </summary>
        public void PsdkEvents_BillingPurchaseRestored(bool restoreResult)
        {
            if (_purchasePromise != null && _purchasePromise.CurState == PromiseState.Pending)
            {
                _purchasePromise.Resolve(new PurchaseResult {success = restoreResult});
            }
        }

        public bool IsPurchased(string itemId)
        {
            return PSDKMgr.Instance.GetBilling() != null && PSDKMgr.Instance.GetBilling().IsPurchased(itemId);
        }

        /// <summary>
        /// When offline, shows the no-internet message and fails with the item id. Otherwise
        /// billing answers through PsdkEvents_BillingPurchaseComplete.
        /// </summary>
        public IPromise<PurchaseResult> PurchaseItem(string itemId)
        {
            _purchasePromise = new Promise<PurchaseResult>();

            if (!networkCheck.HasInternetConnection())
            {
                networkCheck.ShowNoInternetConnectionMessage();
                _purchasePromise.Resolve(new PurchaseResult {success = false, id = itemId});
                return _purchasePromise;
            }

            if (PSDKMgr.Instance.GetBilling() != null)
                PSDKMgr.Instance.GetBilling().PurchaseItem(itemId);
            else
                _purchasePromise.Resolve(new PurchaseResult {success = false, id = itemId});
            return _purchasePromise;
        }

        public bool IsPurchaseInProgress()
        {
            return PSDKMgr.Instance.GetBilling() != null && PSDKMgr.Instance.GetBilling().IsPurchaseInProgress();
        }

        /// <summary>
        /// Only a Purchased result counts as success. Failed and any other code resolve with
        /// success false, each carrying the purchased item's id.
        /// </summary>
        private void PsdkEvents_BillingPurchaseComplete(PurchaseIAPResult result)
        {
            if (result.result == PurchaseIAPResultCode.Purchased)
                _purchasePromise.Resolve(new PurchaseResult {success = true, id = result.purchasedItem.id});
            else if (result.result == PurchaseIAPResultCode.Failed)
                _purchasePromise.Resolve(new PurchaseResult {success = false, id = result.purchasedItem.id});
            else
                _purchasePromise.Resolve(new PurchaseResult() {success = false, id = result.purchasedItem.id});
        }

        public void ClearTransactions()
        {
            if (PSDKMgr.Instance.GetBilling() != null)
                PSDKMgr.Instance.GetBilling().ClearTransactions();
        }

        public bool IsConsumable(string itemId)
        {
            return PSDKMgr.Instance.GetBilling() != null && PSDKMgr.Instance.GetBilling().IsConsumable(itemId);
        }

        /// <summary>
        /// Without billing, the price string falls back to "Unavailable", the currency symbol to
        /// empty and the price to 0.
        /// </summary>
        public string GetLocalizedPriceString(string itemId)
        {
            return PSDKMgr.Instance.GetBilling() == null
                ? "Unavailable"
                : PSDKMgr.Instance.GetBilling().GetLocalizedPriceString(itemId);
        }

        public string GetISOCurrencySymbol(string itemId)
        {
            return PSDKMgr.Instance.GetBilling() == null
                ? string.Empty
                : PSDKMgr.Instance.GetBilling().GetISOCurrencySymbol(itemId);
        }

        public decimal GetPriceInLocalCurrency(string itemId)
        {
            return PSDKMgr.Instance.GetBilling() == null
                ? new decimal(0)
                : PSDKMgr.Instance.GetBilling().GetPriceInLocalCurrency(itemId);
        }

        /// <summary>
        /// A failed show resolves the pending location promise with false.
        /// </summary>
        private void PsdkEvents_onLocationFailedEvent(string location, long attr)
        {
            if (_showLocationPromise == null)
                Debug.Log("PsdkEvents_onLocationFailedEvent _showLocationPromise=null");
            else
                Debug.Log("PsdkEvents_onLocationFailedEvent _showLocationPromise.CurState=" +
                                _showLocationPromise.CurState);

            if (_showLocationPromise != null && _showLocationPromise.CurState == PromiseState.Pending)
            {
                ResolveShowLocationPromise(false);
            }
        }

        /// <summary>
        /// A closed location counts as shown and resolves with true.
        /// </summary>
        private void PsdkEvents_onLocationClosed(string location, long attributes)
        {
            if (_showLocationPromise == null)
                Debug.Log("PsdkEvents_onClosedEvent _showLocationPromise=null");
            else
                Debug.Log("PsdkEvents_onClosedEvent _showLocationPromise.CurState=" +
                                _showLocationPromise.CurState);

            if (_showLocationPromise != null && _showLocationPromise.CurState == PromiseState.Pending)
            {
                ResolveShowLocationPromise(true);
            }
        }

        /// <summary>
        /// Reports the location to the service before asking whether it is ready.
        /// </summary>
        public bool IsLocationReady(PSDKLocation location)
        {
            if (!IsPsdkReady || PSDKMgr.Instance.GetLocationManagerService() == null)
            {
                return false;
            }

            string locationStr = location.ToString();

            PSDKMgr.Instance.GetLocationManagerService().ReportLocation(locationStr);

            return PSDKMgr.Instance.GetLocationManagerService().IsLocationReady(locationStr);
        }

        public bool IsInterstitialVisible()
        {
            return IsPsdkReady && PSDKMgr.Instance.GetLocationManagerService() != null &&
                   PSDKMgr.Instance.GetLocationManagerService().IsViewVisible();
        }

        /// <summary>
        /// Resolving here also raises BlockTouchesEvent(false). So every path that resolves a
        /// location request raises it, whether an early failure in ShowLocation or a closed or
        /// failed event.
        /// </summary>
        private void ResolveShowLocationPromise(bool result)
        {
            if (_showLocationPromise != null && _showLocationPromise.CurState == PromiseState.Pending)
            {
                _showLocationPromise.Resolve(result);
                BlockTouchesEvent(false);
            }
        }

        /// <summary>
        /// Checks in order: the debug flag in a debug build, PSDK readiness, the location service,
        /// then location readiness. Any failure resolves false at once. A successful show raises
        /// BlockTouchesEvent(true) and leaves the promise pending until a closed or failed event.
        /// </summary>
        public IPromise<bool> ShowLocation(PSDKLocation location, bool show_loader = false)
        {
            Debug.Log("PSDKWrapper ShowLocation " + location);

            _showLocationPromise = new Promise<bool>();

            if (Debug.isDebugBuild && DebugDisableAd)
            {
                Debug.Log("PSDKWrapper ShowLocation failed, debug disable ads flag is on");
                ResolveShowLocationPromise(false);
                return _showLocationPromise;
            }

            if (!IsPsdkReady)
            {
                Debug.Log("PSDKWrapper ShowLocation !IsPSDKReady");
                ResolveShowLocationPromise(false);
                return _showLocationPromise;
            }

            if (PSDKMgr.Instance.GetLocationManagerService() == null)
            {
                Debug.Log("PSDKWrapper ShowLocation locationService is null");
                ResolveShowLocationPromise(false);
                return _showLocationPromise;
            }

            string locationStr = location.ToString();
            Debug.Log("PsdkLocationManagerProvider.Show for location " + locationStr);

            if (!IsLocationReady(location))
            {
                Debug.Log("PSDKWrapper ShowLocation !IsLocationReady");
                ResolveShowLocationPromise(false);
                return _showLocationPromise;
            }

            PSDKMgr.Instance.GetLocationManagerService().ReportLocation(locationStr);
            Debug.Log("PsdkLocationManagerProvider : attempting to show " + locationStr);
            AddBreadCrumb("PSDK.LocationManager.ShowLocation: " + locationStr);

            long sourceID = PSDKMgr.Instance.GetLocationManagerService().Show(locationStr);
            // A source id of 0 means nothing was shown for this location.
            if (sourceID == 0)
            {
                Debug.Log("PsdkLocationManagerProvider - no source for location:" + locationStr);
                ResolveShowLocationPromise(false);
                return _showLocationPromise;
            }

            BlockTouchesEvent(true);
            return _showLocationPromise;
        }

        public IPromise<bool> ShowInterstitialMoreApps()
        {
            return ShowLocation(PSDKLocation.moreApps);
        }

        public IPromise<bool> ShowInterstitialInScene()
        {
            return ShowLocation(PSDKLocation.inScene);
        }

        public IPromise<bool> ShowInterstitialMoreAppsInThisSeries()
        {
            return ShowLocation(PSDKLocation.moreAppsInThisSeries);
        }

        public IPromise<bool> ShowInterstitialBackToMenu()
        {
            return ShowLocation(PSDKLocation.backToMainMenu);
        }

        public IPromise<bool> ShowInterstitialSceneTransition()
        {
            return ShowLocation(PSDKLocation.sceneTransitions);
        }

        public IPromise<bool> ShowInterstitialReplayLevel()
        {
            return ShowLocation(PSDKLocation.replayLevel);
        }

        public IPromise<bool> ShowInterstitialPreLevel()
        {
            return ShowLocation(PSDKLocation.preLevel);
        }

        public IPromise<bool> ShowInterstitialPostLevel()
        {
            return ShowLocation(PSDKLocation.postLevel);
        }

        public IPromise<bool> ShowInterstitialFail()
        {
            return ShowLocation(PSDKLocation.fail);
        }

        public IPromise<bool> ShowInterstitialRetry()
        {
            return ShowLocation(PSDKLocation.retry);
        }

        /// <summary>
        /// Does nothing when the banners service is missing, and does not consult DebugDisableAd.
        /// </summary>
        public void ToggleBanners(bool toggle)
        {
            var bannersService = PSDKMgr.Instance.GetBannersService();
            if (bannersService == null)
                return;

            if (toggle)
                bannersService.Show();
            else
                bannersService.Hide();
        }
    }
}
