// Stand-in for the PSDK event system: SDK callbacks, always raised from a runner on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TabTale.Plugins.PSDK
{
    public enum BillerErrors
    {
        NO_ERROR,
        NOT_INITIALIZED,
        STORE_UNAVAILABLE
    }

    public enum PurchaseIAPResultCode
    {
        Purchased,
        Failed,
        Cancelled
    }

    public enum AppLifeCycleResumeState
    {
        Resumed,
        Restarted
    }

    public class PurchasedItem
    {
        public string id;
    }

    public class PurchaseIAPResult
    {
        public PurchaseIAPResultCode result;
        public PurchasedItem purchasedItem;
    }

    public class PsdkEventSystem
    {
        private static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();
        private static PsdkRunner runner;

#pragma warning disable CS0067
        public event Action onPsdkReady;
        public event Action<PurchaseIAPResult> onBillingPurchased;
        public event Action<bool> onBillingPurchaseRestored;
        public event Action<BillerErrors> onBillingInit;
        public event Action<string, long> onClosedEvent;
        public event Action<string, long> onShownEvent;
        public event Action<string, long> onShownFailedEvent;
        public event Action<bool> onRewardedAdDidClosedWithResultEvent;
        public event Action<AppLifeCycleResumeState> onResumeEvent;
#pragma warning restore CS0067

        internal static void Later(Action<PsdkEventSystem> raise)
        {
            if (!runner)
            {
                var go = new GameObject("PSDK_Runner");
                runner = go.AddComponent<PsdkRunner>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }

            queue.Add(new KeyValuePair<int, Action>(Time.frameCount,
                () => raise(PsdkSingleton<PsdkEventSystem>.Instance)));
        }

        internal static void ClearQueue()
        {
            queue.Clear();
        }

        internal static void RaiseDue()
        {
            int i = 0;
            while (i < queue.Count)
            {
                if (queue[i].Key >= Time.frameCount)
                {
                    i++;
                    continue;
                }

                var raise = queue[i].Value;
                queue.RemoveAt(i);
                raise();
            }
        }

        internal void Ready()
        {
            onPsdkReady?.Invoke();
        }

        internal void BillingInit(BillerErrors error)
        {
            onBillingInit?.Invoke(error);
        }

        internal void Purchased(PurchaseIAPResult result)
        {
            onBillingPurchased?.Invoke(result);
        }

        internal void Restored(bool success)
        {
            onBillingPurchaseRestored?.Invoke(success);
        }

        internal void Shown(string location, long id)
        {
            onShownEvent?.Invoke(location, id);
        }

        internal void Closed(string location, long id)
        {
            onClosedEvent?.Invoke(location, id);
        }

        internal void RewardedAdClosed(bool watched)
        {
            onRewardedAdDidClosedWithResultEvent?.Invoke(watched);
        }
    }

    internal class PsdkRunner : MonoBehaviour
    {
        private void Update()
        {
            PsdkEventSystem.RaiseDue();
        }
    }
}
