/*
 * Shows a rate-us prompt whose three choices each hide it; Rate and Never also report the choice
 * to PSDKWrapper, and the back button counts as Later.
 */
using Tabtale;
using TabTale;
using UnityEngine;

public class RateUsPopup : MonoBehaviour, IBackButtonHandler
{
    private void OnEnable()
    {
        BackButtonService.Register(this);
    }

    private void OnDisable()
    {
        BackButtonService.Unregister(this);
    }

    public void Rate()
    {
        PSDKWrapper.Instance.RequestRateUs(true);
        Close();
    }

    public void Later()
    {
        Close();
    }

    public void Never()
    {
        PSDKWrapper.Instance.RequestRateUsNeverShow();
        Close();
    }

    private void Close()
    {
        // Deactivating triggers OnDisable, which unregisters the back-button handler.
        gameObject.SetActive(false);
    }
        
    public bool HandleBackButton()
    {
        Later();
        return true;
    }
}
