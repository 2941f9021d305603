/*
 * Owns the shared sensors. StartSense creates the threat-tile and game-state sensors, whose
 * constructors add them to GlobalSensors, then starts every registered sensor. StopSense stops
 * them in list order.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;
using Photon;
using LitJson;


namespace JumpBall.Master.AI
	{
		public class GlobalSensorManager : PluginReferenceBase
		{
			public GlobalThreatingTilesSensor threatingTilesSensor;
			public GlobalUserDeadInfoSensor deadInfoSensor;
		
			public List<SensorBase> GlobalSensors = new List<SensorBase> ();
			
			public GlobalSensorManager (ServerPlugin plugin) : base (plugin)
			{
			}
			
			public void StartSense ()
			{
				// Construction must come before the loop, because construction is what puts each
				// sensor into GlobalSensors.
				threatingTilesSensor = new GlobalThreatingTilesSensor (Plugin);
				deadInfoSensor = new GlobalUserDeadInfoSensor (Plugin);
			
				foreach (SensorBase sensor in GlobalSensors)
				{
					sensor.StartSense ();
				}
			}
			
			public void StopSense ()
			{
				foreach (SensorBase sensor in GlobalSensors)
				{
					sensor.StopSense ();
				}
			}
		}
	}
