/*
 * An AI mode that presses and releases jump in a loop driven by one-shot timers. It presses,
 * releases after a random 200 to 499 ms, then presses again 1000 ms later. Its desirability is
 * always 0. Start begins the loop and subscribes End to the participant's OnDestory event; End
 * unsubscribes and stops both timers.
 */
using UnityEngine;

namespace JumpBall.Master
{
	public class ModeJump:ModeBase
	{
		public ModeJump (ClientAIController clientAIController):base(clientAIController)
		{
		}



		#region implemented abstract members of ModeBase

		public override float GetDesirablility ()
		{
			return 0;
		}

		public override void Start ()
		{
			JumpPressStart ();

			clientAIController.clientAIParticipant.OnDestory += this.End;
		}



		public override void End ()
		{
			clientAIController.clientAIParticipant.OnDestory -= this.End;
			
			Plugin.StopTimer(this.timer1);
			
			
			Plugin.StopTimer(this.timer2);
		}
		/// <summary>
		/// Handles from the latest CreateOneTimeTimer calls, kept so that End can stop them.
		/// </summary>
		object timer1;
		object timer2;
		public override void Think ()
		{

		}
		private void JumpPressStart()
		{
			clientAIController.Jump ();

			System.Random ra = new System.Random (ClientPhotonNetwork.ServerTimestamp );
			int shortTapTime = ra.Next(200,500);

			timer1 = Plugin.CreateOneTimeTimer(JumpPressEnd,shortTapTime / 1000f);
		}

		private void JumpPressEnd()
		{
			clientAIController.EndJump ();

			System.Random ra = new System.Random (ClientPhotonNetwork.ServerTimestamp );
			// This range yields only 1000, so the pause before the next press is always one
			// second.
			int s = ra.Next(1000,1001);

			 timer2 = Plugin.CreateOneTimeTimer(JumpPressStart,s/1000f);
		}

		#endregion




		public override string ToString ()
		{

			return  "ModeFarmFilpTile";
		}
	}
}
