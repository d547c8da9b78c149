// Stand-in for the Ubimobile toolkit (UbimobileToolkit): a device id made once and kept in PlayerPrefs.
using System;
using UnityEngine;

public class UbimobileToolkit
{
    private const string DeviceIdKey = "UbimobileToolkit.deviceUniqueId";

    public static readonly UbimobileToolkit instance = new UbimobileToolkit();

    public string valdemexDeviceUniqueId()
    {
        if (!PlayerPrefs.HasKey(DeviceIdKey))
        {
            PlayerPrefs.SetString(DeviceIdKey, Guid.NewGuid().ToString("N"));
            PlayerPrefs.Save();
        }
        return PlayerPrefs.GetString(DeviceIdKey);
    }
}
