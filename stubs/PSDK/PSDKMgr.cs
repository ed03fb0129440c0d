// Stand-in for the PSDK manager: hands out in-process fake services that record what the game asks.
namespace TabTale.Plugins.PSDK
{
    public static class PsdkSingleton<T> where T : new()
    {
        public static T Instance { get; internal set; } = new T();
    }

    public class PSDKMgr
    {
        private PSDKMgr()
        {
            NewServices();
        }

        public static PSDKMgr Instance { get; } = new PSDKMgr();

        public PsdkBanners Banners { get; private set; }
        public PsdkBilling Billing { get; private set; }
        public PsdkCrashMonitoring CrashMonitoring { get; private set; }
        public PsdkRewardedAds RewardedAds { get; private set; }
        public PsdkRateUs RateUs { get; private set; }
        public PsdkLocationManager LocationManager { get; private set; }
        public PsdkAnalytics Analytics { get; private set; }
        public int AppIsReadyCount { get; private set; }

        public void Setup()
        {
            PsdkEventSystem.ClearQueue();
            PsdkSingleton<PsdkEventSystem>.Instance = new PsdkEventSystem();
            NewServices();
            PsdkEventSystem.Later(events => events.Ready());
        }

        public void AppIsReady()
        {
            AppIsReadyCount++;
        }

        public IPsdkBanners GetBannersService()
        {
            return Banners;
        }

        public IPsdkBilling GetBilling()
        {
            return Billing;
        }

        public IPsdkCrashMonitoringTool GetCrashMonitoringToolService()
        {
            return CrashMonitoring;
        }

        public IPsdkRewardedAds GetRewardedAdsService()
        {
            return RewardedAds;
        }

        public IPsdkRateUs GetRateUs()
        {
            return RateUs;
        }

        public IPsdkLocationManager GetLocationManagerService()
        {
            return LocationManager;
        }

        public IPsdkAnalytics GetAnalyticsService()
        {
            return Analytics;
        }

        private void NewServices()
        {
            Banners = new PsdkBanners();
            Billing = new PsdkBilling();
            CrashMonitoring = new PsdkCrashMonitoring();
            RewardedAds = new PsdkRewardedAds();
            RateUs = new PsdkRateUs();
            LocationManager = new PsdkLocationManager();
            Analytics = new PsdkAnalytics();
            AppIsReadyCount = 0;
        }
    }
}
