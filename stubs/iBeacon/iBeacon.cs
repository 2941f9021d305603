// Stand-in for the iBeacon plug-in (iBeaconReceiver, iBeaconServer, BluetoothState): this machine has no Bluetooth LE, so Bluetooth reports unsupported, a scan finds nothing and nothing is transmitted.
using System;
using UnityEngine;

public enum BluetoothLowEnergyState { UNSUPPORTED, POWERED_ON }

public enum BeaconType { iBeacon }

[Serializable]
public class Beacon
{
    public string UUID;
    public int major;
    public int minor;
    public string regionName;
    public BeaconType type = BeaconType.iBeacon;
    public DateTime lastSeen;

    public Beacon(string uuid, int major, int minor) { UUID = uuid; this.major = major; this.minor = minor; lastSeen = DateTime.Now; }
}

[Serializable]
public class iBeaconRegion
{
    public string regionName;
    public Beacon beacon;

    public iBeaconRegion(string regionName, Beacon beacon) { this.regionName = regionName; this.beacon = beacon; }
}

public static class BluetoothState
{
    public delegate void BluetoothStateChanged(BluetoothLowEnergyState state);
    public static event BluetoothStateChanged BluetoothStateChangedEvent;

    /// <summary>Reports the (absent) adapter's state to the listeners.</summary>
    public static void Init(bool showAlert)
    {
        Debug.Log("[iBeacon stand-in] Bluetooth LE: " + GetBluetoothLEStatus());
        var handler = BluetoothStateChangedEvent;
        if (handler != null) handler(GetBluetoothLEStatus());
    }

    public static BluetoothLowEnergyState GetBluetoothLEStatus() { return BluetoothLowEnergyState.UNSUPPORTED; }
}

public class iBeaconReceiver : MonoBehaviour
{
    public delegate void BeaconRangeChanged(Beacon[] beacons);
    public static event BeaconRangeChanged BeaconRangeChangedEvent;

    static iBeaconReceiver instance;
    public iBeaconRegion[] _regions = new iBeaconRegion[0];

    void Awake() { instance = this; }

    /// <summary>The regions set on the scene's receiver (none without one).</summary>
    public static iBeaconRegion[] regions
    {
        get { return instance != null ? instance._regions : new iBeaconRegion[0]; }
    }

    /// <summary>No radio here: the scan finds no beacon, so the range event never fires.</summary>
    public static void Scan() { Debug.Log("[iBeacon stand-in] scan: no Bluetooth LE, nothing found"); }

    public static void Stop() { Debug.Log("[iBeacon stand-in] scan stopped"); }
}

public class iBeaconServer : MonoBehaviour
{
    public static iBeaconRegion region;

    public static bool checkTransmissionSupported() { return false; }

    public static void Transmit() { Debug.Log("[iBeacon stand-in] transmit: not supported, nothing sent"); }

    public static void StopTransmit() { }
}
