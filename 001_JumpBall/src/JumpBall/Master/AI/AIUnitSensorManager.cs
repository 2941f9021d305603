/*
 * Creates the four per-AI sensors, each bound to the same plugin and AI controller, and exposes
 * them as fields for modes to query. StartSense and StopSense forward to every entry in AISensors.
 * The constructor adds nothing to that list, so only sensors added to it elsewhere are started or
 * stopped.
 */
using System.Collections.Generic;

namespace JumpBall.Master.AI
{
    public class AIUnitSensorManager : PluginReferenceBase
    {
        public AIUnitPickUpSensor AIUnitPickUpSensor;

        public AIUnitPathSensor AIUnitPathSensor;

        public AIUnitBallSensor AIUnitBallSensor;

        public AIUnitTileSensor AIUnitTileSensor;

        /// <summary>
        /// Not filled by the constructor, so the four sensor fields above are not in it unless
        /// added.
        /// </summary>
        public List<SensorBase> AISensors = new List<SensorBase>();

        public AIUnitSensorManager(ServerPlugin plugin, ClientAIController clientAIController)
            : base(plugin)
        {
            this.AIUnitPickUpSensor = new AIUnitPickUpSensor(plugin, clientAIController);
            this.AIUnitTileSensor = new AIUnitTileSensor(plugin, clientAIController);
            this.AIUnitPathSensor = new AIUnitPathSensor(plugin, clientAIController);
            this.AIUnitBallSensor = new AIUnitBallSensor(plugin, clientAIController);
        }

        public void StartSense()
        {
            foreach (var aiSensor in AISensors)
            {
                aiSensor.StartSense();
            }
        }

        public void StopSense()
        {
            foreach (var aiSensor in AISensors)
            {
                aiSensor.StopSense();
            }
        }


    }
}
