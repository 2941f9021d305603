namespace JumpBall.Master
{
	/// <summary>
	/// The tutorial room ("Mode" = "guide"): players join and get colors as in Endless, but the
	/// round has no clock and no join window; its bots stand still and stay dead (ClientAIController).
	/// </summary>
	internal class ClientGuideGameLogic : ClientEndlessGameLogic
	{
		public ClientGuideGameLogic (ServerPlugin plugin) : base(plugin)
		{
		}

		public override void GameStart ()
		{
			CreateAIs ();
		}
	}
}
