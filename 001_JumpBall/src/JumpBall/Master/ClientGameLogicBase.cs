/*
 * Shared base for game modes. It declares the lifecycle hooks, holds the live AI controllers, and
 * supplies name and id helpers that check ClientGameController's participant dictionaries. A
 * returned name or id stays unique only if the caller registers it before asking again.
 */
using System.Collections.Generic;
using Photon;
using JumpBall.Master.AI;
using JumpBall.MasterClientShare;
using UnityEngine;

namespace JumpBall.Master
{
	public abstract class ClientGameLogicBase : PluginReferenceBase
	{
		public List<ClientAIController> ClientAIControllers = new List<ClientAIController> ();
		
		public int AIDensity = 0;

		public ClientGameLogicBase (ServerPlugin plugin) : base(plugin)
		{
		}
		
		public abstract Dictionary<byte, string> GetAllColors ();
		
		public abstract void RemoveAI (ClientAIController clientAIController);
		
		public abstract void GameStart ();
		
		public abstract void CreateAI (float cheatPickUp = 1f);
		
		public abstract void CreateAIs ();
		
		public abstract void InitUserPlayer (User user, string playerName, byte color, string skinId,string tileSkinId, Dictionary<string, double> skillFunctionIdBuff, List<string> skillIds);
		
		public abstract void DestoryUserPlayer (User user);
		
		
		/// <summary>
		/// Appends the first free "(n)" suffix, e.g. with "Bob" and "Bob(1)" taken it returns
		/// "Bob(2)". A name not yet taken passes through unchanged.
		/// </summary>
		protected string CheckAndGetName (string playerName)
		{
			if (Plugin.ClientGameController.PlayerNameParticipantDict.ContainsKey (playerName))
			{
				int i = 1;
				
				while (true)
				{
					string tmpPlayerName = playerName + "(" + i + ")";
					if (!Plugin.ClientGameController.PlayerNameParticipantDict.ContainsKey (tmpPlayerName))
					{
						playerName = tmpPlayerName;
						break;
					}
					i++;
				}
			}
			
			return playerName;
		}
		
		private byte _lastGeneratePlayerId;
		
		/// <summary>
		/// The first call returns 1 and sets the marker to 96. Later calls scan upward from the
		/// last id to 99, then wrap to 1..99, returning 0 if all 99 are registered. E.g. successive
		/// calls give 1, 97, 98, 99, then 2.
		/// </summary>
		protected byte GetPlayerId ()
		{
			byte playerId = 0;
		
			if (_lastGeneratePlayerId == 0)
			{
				_lastGeneratePlayerId = 96;
			
				return 1;
			}
		
			for (byte i = (byte)(_lastGeneratePlayerId + 1); i < 100; i++)
			{
				if (!Plugin.ClientGameController.PlayerIdParticipantDict.ContainsKey (i))
				{
					playerId = i;
				
					break;
				}
			}
		
			if (playerId == 0)
			{
				for (byte i = 1; i < 100; i++)
				{
					if (!Plugin.ClientGameController.PlayerIdParticipantDict.ContainsKey (i))
					{
						playerId = i;
					
						break;
					}
				}
			}
		
			// A result of 0 leaves the marker unchanged.
			if (playerId != 0)
				_lastGeneratePlayerId = playerId;
			
			return playerId;
		}
	}
}
