/*
 * Base for sensors that belong to one bot. It holds that bot's controller through a weak reference
 * and exposes the controller's participant to subclasses.
 */
using System;
using Photon;

namespace JumpBall.Master.AI
{
	public abstract class AIUnitSensorBase : SensorBase
	{
		private WeakReference _weakReferenceToClientAIController;

		public AIUnitSensorBase (ServerPlugin plugin, int senseInterval, ClientAIController clientAIController) : base(plugin, senseInterval)
		{
			_weakReferenceToClientAIController = new WeakReference (clientAIController);
		}

		public ClientAIController clientAIController{
			get {
				// After the controller has been garbage collected this yields null, and
				// ClientAIParticipant then has nothing to read from.
				return (ClientAIController)_weakReferenceToClientAIController.Target;
			}
		}

		protected ClientAIParticipant ClientAIParticipant{
			get {
				return clientAIController.clientAIParticipant;
			}
		}
	}
}
