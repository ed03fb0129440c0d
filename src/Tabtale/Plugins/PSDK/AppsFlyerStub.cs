/*
 * No-op service: purchase reports and the started event are ignored, and GetImplementation returns
 * the stub itself.
 */
namespace TabTale.Plugins.PSDK
{
    public class AppsFlyerStub : IPsdkAppsFlyer, IPsdkService
    {
        public void ReportPurchase(string price, string currency)
        {
        }
        
        public IPsdkAppsFlyer GetImplementation()
        {
            return this;
        }
        public void psdkStartedEvent(){}
        
    }
}
