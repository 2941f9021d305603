/*
 * Default AI mode with desirability 0 and empty Start, End and Think hooks, plus a 333 ms
 * desirability interval that subclasses reset.
 */
using UnityEngine;
namespace JumpBall.Master
{
	public class ModeBase:ClientAIControllerReferenceBase
	{
		
		public int calcDesirablilityIntervalMs = 333;
		

		public ModeBase (ClientAIController clientAIController):base(clientAIController)
		{
		}


		public virtual float GetDesirablility()
		{
		
			return 0f;

		}
		
		public virtual void Start()
		{
			
		}
		public virtual void End ()
		{
			
		}

		public virtual void Think()
		{
			
		}
		

	}
}
