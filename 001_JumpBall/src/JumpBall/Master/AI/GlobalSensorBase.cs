/*
 * Base for sensors shared by all bots; constructing one registers it with the plugin's
 * GlobalSensorManager.
 */
using Photon;

namespace JumpBall.Master.AI
{
	public abstract class GlobalSensorBase : SensorBase
	{
		public GlobalSensorBase (ServerPlugin plugin, int senseInterval) : base (plugin, senseInterval)
		{
			plugin.GlobalSensorManager.GlobalSensors.Add (this);
		}
	}
}
