/*
 * Static haptics wrapper over NiceVibrations: each effect method plays only when the "Vibrate"
 * PlayerPrefs key is 1, which is also its default. Callers such as EndScreen and Pin also check a
 * separate "Haptics" key, so both must allow it.
 */
using UnityEngine;
using MoreMountains.NiceVibrations;

public static class Vibrations
{
    /// <summary>
    /// Read once, when the class is first used.
    /// </summary>
    public static bool isIphone = Application.platform == RuntimePlatform.IPhonePlayer;

    public static bool Enabled
    {
        get
        {
            return PlayerPrefs.GetInt("Vibrate", 1) == 1;
        }
        set
        {
            // Stored as 1 or 0 so the getter's comparison with 1 round-trips.
            PlayerPrefs.SetInt("Vibrate", value ? 1 : 0);
        }
    }

    /// <summary>
    /// GameManager.Awake calls this once at startup; it does nothing off iPhone builds.
    /// </summary>
    public static void InitIphoneHaptic()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
            MMVibrationManager.iOSInitializeHaptics();
    }

    public static void LightVibration()
    {
        if (Enabled)
            MMVibrationManager.Haptic(HapticTypes.LightImpact, false);
    }

    public static void MediumVibration()
    {
        if (Enabled)
            MMVibrationManager.Haptic(HapticTypes.MediumImpact, false);
    }

    public static void HeavyVibration()
    {
        if (Enabled)
            MMVibrationManager.Haptic(HapticTypes.HeavyImpact, false);
    }

    public static void FailureVibration()
    {
        if (Enabled)
            MMVibrationManager.Haptic(HapticTypes.Failure, false);
    }

    public static void SelectionVibration()
    {
        if (Enabled)
            MMVibrationManager.Haptic(HapticTypes.Selection, false);
    }

    public static void SuccessVibration()
    {
        if (Enabled)
            MMVibrationManager.Haptic(HapticTypes.Success, false);
    }

    public static void WarningVibration()
    {
        if (Enabled)
            MMVibrationManager.Haptic(HapticTypes.Warning, false);
    }
}
