/// <summary>
/// Empty class whose only member is a parameterless constructor that does nothing.
/// </summary>
public class ARKitPlaneAnchorManager
{
	public ARKitPlaneAnchorManager ()
	{
	}
}
