#if UNITY_IOS || UNITY_TVOS
/// <summary>
/// ReplayKit live broadcast. It is absent from this build, so a broadcast is never available.
/// </summary>
public class BroadcastManager
{
	private static BroadcastManager instance;

	public static BroadcastManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new BroadcastManager();
			}
			return instance;
		}
	}

	public bool broadcastAvaiable()
	{
		return false;
	}
}
#endif
