using System;
using UnityEngine;

public static class DeviceUtil
{
    private const string DEVICE_ID_KEY = "DeviceUniqueIdentifier";

    /// <summary>
    /// Made once and kept in PlayerPrefs; forceNew replaces the kept id.
    /// </summary>
    public static string GenerateDeviceUniqueIdentifier (bool forceNew)
    {
        string deviceId = PlayerPrefs.GetString (DEVICE_ID_KEY, string.Empty);
        if (forceNew || deviceId == string.Empty) {
            deviceId = Guid.NewGuid ().ToString ("N");
            PlayerPrefs.SetString (DEVICE_ID_KEY, deviceId);
            PlayerPrefs.Save ();
            Debug.Log ("DeviceUtil - GenerateDeviceUniqueIdentifier() new id=" + deviceId);
        }
        return deviceId;
    }

    /// <summary>
    /// No advertising id is given on this device.
    /// </summary>
    public static string GetAdvertisingIdentifier ()
    {
        return null;
    }
}
