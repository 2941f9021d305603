/*
 * Base for objects bound to one ClientAIController: it hands the controller's Plugin to the plugin
 * base and exposes the controller plus shortcuts to its tile and pick-up sensors.
 */
using UnityEngine;
using JumpBall.Master.AI;
namespace JumpBall.Master
{
	public abstract class ClientAIControllerReferenceBase:PluginReferenceBase
	{

		private ClientAIController _clientAIController;

		public ClientAIControllerReferenceBase (ClientAIController clientAIController):base(clientAIController.Plugin)
		{

			this._clientAIController = clientAIController;


		}

		protected ClientAIController clientAIController {
			get{
				return this._clientAIController;
			}
		}

		protected AIUnitTileSensor TileSensor {
			get{
				return clientAIController.AIUnitSensorManager.AIUnitTileSensor;
			}
		}

		protected AIUnitPickUpSensor PickUpSensor {
			get{

				return clientAIController.AIUnitSensorManager.AIUnitPickUpSensor;
			}
		}
		
	}
}
