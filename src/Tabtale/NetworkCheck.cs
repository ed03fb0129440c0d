/*
 * Says whether Unity reports any network reachability, and logs a warning when asked to tell the
 * player there is none.
 */
using UnityEngine;

namespace Tabtale
{
    public class NetworkCheck : MonoBehaviour
    {
        public bool HasInternetConnection()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public void ShowNoInternetConnectionMessage()
        {
            Debug.LogWarning("No internet connection. Please check your connection and try again.");
        }
    }
}
