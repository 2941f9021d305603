/*
 * Exposes a static device-token registration entry point whose body is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public static class AWSPlugin
{
	public static void TokenRegister(byte[] deviceToken)
	{
		
	}
}
