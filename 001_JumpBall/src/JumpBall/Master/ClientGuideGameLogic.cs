namespace JumpBall.Master
{
	/// <summary>
	/// The tutorial room ("Mode" = "guide"): players join and get colors as in Endless, but the
	/// round has no clock, no join window and no bots.
	/// </summary>
	internal class ClientGuideGameLogic : ClientEndlessGameLogic
	{
		public ClientGuideGameLogic (ServerPlugin plugin) : base(plugin)
		{
		}

		public override void GameStart ()
		{
		}
	}
}
