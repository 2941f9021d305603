/*
 * Base for all sensors. The interval passed at construction decides how UpdateSense is driven, and
 * subclasses hook setup and teardown through Start and End.
 */
using System.Collections.Concurrent;
using UnityEngine;
using Photon;
using LitJson;

namespace JumpBall.Master.AI
{
	public abstract class SensorBase : PluginReferenceBase
	{
		private int _senseInterval = -1;
		private object _updateSenseTimer;

		public SensorBase (ServerPlugin plugin, int senseInterval) : base (plugin)
		{
			_senseInterval = senseInterval;
		}

		public int SenseInterval{
			get {
				return _senseInterval;
			}
		}

		/// <summary>
		/// Start always runs first. A negative interval means no periodic updates; zero hooks the
		/// server's main update; a positive value is milliseconds divided by 1000 for a repeating
		/// timer, e.g. 2000 becomes 2.0.
		/// </summary>
		public void StartSense ()
		{
			Start ();
			if (SenseInterval < 0) {
				return;
			} else if (SenseInterval == 0) {
				Plugin.OnServerMainUpdate += UpdateSense;
			} else {
				_updateSenseTimer = Plugin.CreateTimer (UpdateSense, 0, SenseInterval / 1000.0f);
			}
		}

		/// <summary>
		/// Removes the hook that matches the interval, then calls End.
		/// </summary>
		public void StopSense ()
		{			
			if (SenseInterval < 0) {
				return;
			} else if (SenseInterval == 0) {
				Plugin.OnServerMainUpdate -= UpdateSense;
			} else {
				Plugin.StopTimer (_updateSenseTimer);
			}
			
			End ();
		}

		public virtual void UpdateSense ()
		{
		}

		protected virtual void Start ()
		{
		}

		protected virtual void End ()
		{
		}
	}
}
