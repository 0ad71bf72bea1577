using System;
using UnityEngine;

// The machine the game runs on, as a bug report sends it (JsonUtility.ToJson(new DeviceInfo())).
[Serializable]
public class DeviceInfo
{
    public string deviceModel = SystemInfo.deviceModel;
    public string operatingSystem = SystemInfo.operatingSystem;
    public string processorType = SystemInfo.processorType;
    public int processorCount = SystemInfo.processorCount;
    public int systemMemorySize = SystemInfo.systemMemorySize;
}
