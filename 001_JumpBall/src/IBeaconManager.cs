/*
 * Scans for and broadcasts iBeacons for local multiplayer. Each public call does nothing unless
 * GameGameUtils reports local multiplayer available, and scanning also needs Bluetooth LE powered
 * on. A scan subscribes OnBeaconRangeChanged to the receiver event, and StopScanIBeacon
 * unsubscribes it. Each range update merges incoming beacons into ReceivedBeacons and prunes stale
 * ones. Broadcasting records the transmitted beacon in MyBeacon until StopBroadcastIBeacon clears
 * it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.talrevex.mekuru;

public class IBeaconManager : MonoBehaviour
{
	public static readonly string iBeaconRegionName = "com.talrevex.jumpball";
	public static readonly string iBeaconUUID = "1256513A-5E9A-4595-B900-C87AE51F208A";
	public NetworkManager networkManager;

	private Beacon _myBeacon;

	List<Beacon> _receivedBeacons = new List<Beacon>();
	public List<Beacon> ReceivedBeacons
	{
		get { return _receivedBeacons; }
	}

	public Beacon MyBeacon
	{
		get { return _myBeacon;}
	}

	public void ScanIBeacon()
	{
		// The list is cleared before the availability checks, so even a scan that returns early
		// leaves ReceivedBeacons empty.
		_receivedBeacons.Clear();
		if (!GameUtils.IsLocalMultiPlayAvaiable())
		{
            return;
        }

		if (BluetoothState.GetBluetoothLEStatus () != BluetoothLowEnergyState.POWERED_ON)
		{
			return;
		}

		// Pair each call with StopScanIBeacon, which removes this handler, so the handler stays
		// attached only once.
		iBeaconReceiver.BeaconRangeChangedEvent += OnBeaconRangeChanged;

		foreach(iBeaconRegion reg in iBeaconReceiver.regions)
		{
			Debug.LogFormat ("region,{0},{1},{2},{3},{4},{5}", reg.regionName, reg.beacon.type.ToString(), reg.beacon.regionName, reg.beacon.UUID, reg.beacon.major, reg.beacon.minor);
			
		}

		iBeaconReceiver.Scan();
	}

	public void StopScanIBeacon()
	{
		if (!GameUtils.IsLocalMultiPlayAvaiable())
		{
            return;
        }

		if (BluetoothState.GetBluetoothLEStatus () != BluetoothLowEnergyState.POWERED_ON)
		{
			return;
		}
        iBeaconReceiver.BeaconRangeChangedEvent -= OnBeaconRangeChanged;
        iBeaconReceiver.Stop();
	}

	void OnBeaconRangeChanged(Beacon[] beacons)
	{
		Debug.LogFormat ("OnBeaconRangeChanged,{0}", beacons.Length);
    	foreach (Beacon bea in beacons)
		{
            Debug.LogFormat("OnBeaconRangeChanged,{0},{1},{2},{3}", bea.regionName, bea.UUID, bea.major, bea.minor);
		

            // add or replace in list
            int index = _receivedBeacons.IndexOf(bea);
            if (index == -1)
            {
                _receivedBeacons.Add(bea);
            } else
            {
                _receivedBeacons[index] =  bea;
            }
		}

		// remove 10 seconds lost beacons
		for (int i = _receivedBeacons.Count - 1; i >= 0; i--)
		{
			if (_receivedBeacons[i].lastSeen.AddSeconds(10) < DateTime.Now)
			{
				var b = _receivedBeacons[i];
				Debug.LogFormat("OnBeaconRangeChanged remove beacon,{0},{1},{2},{3}", b.regionName, b.UUID, b.major, b.minor);
				_receivedBeacons.RemoveAt(i);
			}
		}
    }

	public void BroadcastIBeacon(int major, int minor)
	{
        if (!GameUtils.IsLocalMultiPlayAvaiable())
        {
            return;
        }

        if (!iBeaconServer.checkTransmissionSupported())
		{
			Debug.LogError("Device Cannot use iBeacon");
			return;
		}
        if (BluetoothState.GetBluetoothLEStatus () != BluetoothLowEnergyState.POWERED_ON)
		{
			return;
		}
        // The current transmission is stopped before the region is replaced, so the new major and
        // minor take effect on Transmit.
        iBeaconServer.StopTransmit();

		// MyBeacon is a separate Beacon instance built from the same UUID, major and minor as the
		// transmitted region.
		_myBeacon = new Beacon(iBeaconUUID, major, minor);

		iBeaconServer.region = new iBeaconRegion(iBeaconRegionName, new Beacon(iBeaconUUID, major, minor));
		iBeaconServer.Transmit();
	}

	public void StopBroadcastIBeacon()
	{
		if (!GameUtils.IsLocalMultiPlayAvaiable())
		{
            return;
        }

		if (!iBeaconServer.checkTransmissionSupported())
		{
			Debug.LogError("Device Cannot use iBeacon");
			return;
		}
		// Unlike BroadcastIBeacon, this path does not check the Bluetooth LE state before
		// stopping.
		iBeaconServer.StopTransmit();
		_myBeacon = null;
	}
}
