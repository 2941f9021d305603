/*
 * Helper for the plugin that reads and writes Photon room custom properties and ranks participants
 * at the end of a game to award coins. CompareParticipantRank puts a higher PickUpValue first,
 * then an earlier LastTimeSetPickUpValue, then a higher PlayerId. AddUsersCoinsByRank sorts the
 * participants with it, assigns ranks from 1 and a coin amount from the rank table, then reports
 * the local player's coins to UserManager.OfflinePlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using JumpBall.MasterClientShare;

namespace JumpBall.Master
{
    public class PluginHelper
    {
        public readonly int AIDifficultyLevel = DebugConfigController.AIDifficultyLevel;

        private ServerPlugin Plugin;

        public PluginHelper(ServerPlugin plugin)
        {
            Plugin = plugin;
        }

        public Dictionary<string, object> AllCustomRoomProperties()
        {
            Dictionary<string, object> allProperties = new Dictionary<string, object>();
            // Each key is cast to string, so a non-string key throws InvalidCastException.
            foreach(DictionaryEntry de in PhotonNetwork.room.CustomProperties)
            {
                allProperties.Add((string)de.Key,de.Value); 
            }
			return allProperties;
		}

        public void SetRoomProperties(string key,object value)
        {
            // Outside a room the property is not set and nothing is reported.
            if (PhotonNetwork.room != null)
            {
                PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { key, value } });
            }
        }

        public void RemoveUser(int actorNr)
        {

        }
			

        public bool IsPhotonServer
        {
            get
            {
                // Always false here.
                return false;
            }
        }

        public string RoomName
        {
            get
            {
                return PhotonNetwork.room.Name;
            }
        }

        public void DeleteRoomName()
		{
        }

		private void OnHttpResponse(bool isOK,JsonData body)
		{

		}

        public static int CompareParticipantRank(ClientParticipantBase playerA, ClientParticipantBase playerB)
        {

            if (playerA.PickUpValue > playerB.PickUpValue)
            {
                return -1;
            }
            else if (playerA.PickUpValue < playerB.PickUpValue)
            {
                return 1;
            }

            // With equal values, the participant who reached that value earlier ranks higher.
            if (playerA.LastTimeSetPickUpValue < playerB.LastTimeSetPickUpValue)
            {
                return -1;
            }
            else if (playerA.LastTimeSetPickUpValue > playerB.LastTimeSetPickUpValue)
            {
                return 1;
            }

            // With value and time both equal, the higher player id ranks first.
            if (playerA.PlayerId > playerB.PlayerId)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        public void AddUsersCoinsByRank(out Dictionary<byte,int> playerRanks,out Dictionary<byte, int> playerCoins)
        {
            playerRanks = new Dictionary<byte, int>();
            playerCoins = new Dictionary<byte, int>();
            var participants = new List<ClientParticipantBase>(Plugin.ClientGameController.PlayerIdParticipantDict.Values);
            participants.Sort(CompareParticipantRank);
            // i is the rank, starting at 1.
            for (int i = 1; i <= participants.Count; i++)
            {
                var p = participants[i-1];
                // Ranks beyond the table reuse its last entry; e.g. with 3 entries, ranks 1 to 3
                // use indices 0 to 2 and rank 5 uses index 2.
                int coins = GlobalConfigManager.sOfflineRankCoins[i > GlobalConfigManager.sOfflineRankCoins.Count
                    ? GlobalConfigManager.sOfflineRankCoins.Count - 1
                    : i - 1];
                playerRanks.Add(p.PlayerId, i);
                playerCoins.Add(p.PlayerId, coins);

            }
            // Throws if the local player's id is not among the ranked participants.
            UserManager.Instance.OfflinePlay(playerCoins[GameController.Instance.MyPlayerMove.PlayerId], null);

        }
			

        public void RunViewUpdate()
        {
                                
        }
    }
}
