/*
 * Runs a restore-purchases button that requests a restore on click and is interactable only while
 * billing is ready. It hides itself in Awake, so OnEnable runs only once something reactivates it.
 * While enabled, it follows PSDKWrapper's billing-ready event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tabtale
{
    public class RestorePurchasesButton : MonoBehaviour
    {
        private Button button;

        private void Awake()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
            gameObject.SetActive(false);
        }

        private void OnClick()
        {
            PSDKWrapper.Instance.RequestRestorePurchases(true).Done(result =>
            {
                if (result.success)
                {
                    // A successful restore disables the button, but a later billing-ready event or
                    // re-enable can turn it back on.
                    RefreshButtonState(false);
                }
            });
        }

        private void OnEnable()
        {
            RefreshButtonState(PSDKWrapper.Instance.IsBillingReady);
            PSDKWrapper.OnBillingReady += PsdkWrapperOnOnBillingReady;
        }

        private void OnDisable()
        {
            PSDKWrapper.OnBillingReady -= PsdkWrapperOnOnBillingReady;
        }

        private void PsdkWrapperOnOnBillingReady(bool result)
        {
            RefreshButtonState(result);
        }

        private void RefreshButtonState(bool toggle)
        {
            button.interactable = toggle;
        }
    }
}
