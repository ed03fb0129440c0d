/*
 * Decides whether and how to show a rate-us prompt: the PSDK prompt on platforms other than
 * Android, the game's own popup on Android.
 */
namespace Tabtale {
    public static class RateUsService {
        public static bool DidSeePopup = false;

        public static bool ShouldShowRateUs() {
            // On iPhone and in the macOS editor this returns true without checking DidSeePopup or
            // the satisfaction point.
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ||
                UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor) {
                return true;
            }

            if (DidSeePopup) {
                return false;
            }

            return PSDKWrapper.Instance.RequestRateUsLargeSatisfactionPoint();
        }

        public static void RequestRateUs() {
            if (ShouldShowRateUs()) {
                // Only the Android branch sets DidSeePopup, so on Android the game's popup appears
                // at most once while the flag stays set.
                if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.Android) {
                    PSDKWrapper.Instance.RequestRateUs(false);
                } else {
                    if (!DidSeePopup) {
                        DidSeePopup = true;
                        GameManager.Instance.ShowRateUs();
                    }
                }
            }
        }
    }
}
