/*
 * Groups static calls for payment queue, region, endpoint, permission and push setup. Here each
 * setup call does nothing, the string queries return "unknown" and the four status queries return
 * 2.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public static class iOSEvtebexPlugins
{
	public static void FinishPaymentQueue ()
	{ 
		
	}

	public static string GetRegionCode ()
	{
		return "unknown";
	}

	public static string GetPinpointEndpointId ()
	{
		return "unknown";
	}

	public static void InitCamera ()
	{

	}

	public static void InitLocation ()
	{

	}

	public static void InitBluetooth ()
	{

	}

	public static void InitPush ()
	{

	}


	public static int GetCameraStatus ()
	{
		return 2;
	}

	public static int GetBluetoothStatus ()
	{
		return 2;
	}
	public static int GetLocationStatus ()
	{
		return 2;
	}
	public static int GetPushStatus ()
	{
		return 2;
	}



	public static void SetCallbackObjectName (string ObjectName)
	{ 

	}
}
