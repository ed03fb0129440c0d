// Stand-in for NiceVibrations: records and logs haptic pulses instead of vibrating.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes
    {
        Selection,
        Success,
        Warning,
        Failure,
        LightImpact,
        MediumImpact,
        HeavyImpact
    }

    public static class MMVibrationManager
    {
        public static readonly List<HapticTypes> Pulses = new List<HapticTypes>();
        public static int iOSInitializeCount;

        public static void iOSInitializeHaptics()
        {
            iOSInitializeCount++;
        }

        /// <summary>
        /// defaultToRegularVibrate is ignored here; the library uses it to fall back to plain
        /// vibration.
        /// </summary>
        public static void Haptic(HapticTypes type, bool defaultToRegularVibrate = false)
        {
            Pulses.Add(type);
            Debug.Log("Haptic: " + type);
        }
    }
}
