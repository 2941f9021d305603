using System;
using System.Linq;
using JumpBall.Master;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace JumpBall.Tests.Match
{
    /// <summary>The way into a match (the menu's "vs bots" play button, or the guide) and handles on its two sides.</summary>
    static class Match
    {
        public static GameController Gc => GameController.Instance;
        public static PlayerMove Me => GameController.Instance.MyPlayerMove;
        public static ClientGameController Server => Object.FindObjectOfType<ServerPlugin>().ClientGameController;
        public static ClientParticipantBase ServerMe => Server.PlayerIdParticipantDict[Me.PlayerId];
        public static ParticipantBase Ball(ClientParticipantBase p) => Gc.AllPlayerIdParticipantDict[p.PlayerId];
        public static ClientTileController Tile(float x, float z) => Server.ClientMapController.GetTileWithCoordinate(new Vector3(x, 0, z));
        public static string Text(string name) => GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;

        /// <summary>Boots to the menu (region, nickname), the beginner guide done unless `guide`; plays; waits for the round.</summary>
        public static void Play(bool guide = false, Action inMenu = null)
        {
            TestHost.Boot();
            Stick(0);   // the touch screen let go (ETCInput's state outlives a test)
            ETCInput.SetButton("button jump", false);
            ETCInput.SetButton("button fireworks", false);
            TestHost.RunUntil(() => Object.FindObjectOfType<RegionPopup>() != null, 20, "the region popup");
            TestHost.Tap("call RegionPopup.SwitchState 2");
            TestHost.RunUntil(() => Object.FindObjectOfType<YourNamePopup>() != null, 20, "the nickname popup");
            TestHost.Tap("type NameField Ann");
            TestHost.Tap("call YourNamePopup.YNConfirm");
            TestHost.RunUntil(() => SceneManager.GetActiveScene().name == "CartoonMenu"
                && !LoadingManagerFill.Instance.loadingCanvas.gameObject.activeInHierarchy, 60, "the menu");
            if (!guide)
            {
                UserManager.Instance.completePhase();
                UserManager.Instance.initPhase();
            }
            inMenu?.Invoke();
            if (guide)
            {
                CartoonMenuController.sCreateAI = true;
                TestHost.Tap("call CartoonMenuController.HeroDidPick Guide");
            }
            else
            {
                TestHost.Tap("call CartoonMenuController.VsBotBtnDidClicked");
                TestHost.Tap("call CanvasUseItemController.PlayDidClicked");
            }
            TestHost.RunUntil(() => Gc != null && (Gc.IsInitFinished || Object.FindObjectOfType<GuideVideoPopup>() != null), 60, "the round");
        }

        /// <summary>Past the opening freeze and the start immunity (6.7 s + 3 s).</summary>
        public static void PastStart() => Engine.RunFor(10.5f);

        /// <summary>Removes all bots but `keep`, which stand still; waits until they and the player are alive and mortal.</summary>
        public static ClientAIParticipant[] Bots(int keep)
        {
            var bots = Server.AIPlayerIdParticipantDict.Values.OrderBy(b => !b.IsOnBoard).ToList();
            foreach (var bot in bots.Skip(keep)) Server.GameLogic.RemoveAI(bot.ClientAIController);
            foreach (var bot in bots.Take(keep)) bot.ClientAIController._isActionable = false;
            Engine.RunFor(2);   // jumps and waves under way end
            if (ServerMe.BallStateMachine.ActiveState == ServerMe.BallStateMachine.DeadState) Gc.OnReborn();
            var balls = bots.Take(keep).Append(ServerMe).ToList();
            TestHost.RunUntil(() => balls.All(b => b.BallStateMachine.ActiveState == b.BallStateMachine.MoveState && !b.IsImmortal), 10, "the balls at rest");
            return bots.Take(keep).ToArray();
        }

        /// <summary>Puts a ball at (x, z): the player's by its own transform, a bot's by the master.</summary>
        public static void Place(ClientParticipantBase p, float x, float z)
        {
            if (p is ClientAIParticipant) p.Position = new Vector3(x, p.StayOnFlatYValue, z);
            else Me.transform.localPosition = new Vector3(x, Me.transform.localPosition.y, z);
            Engine.RunFrames(2);
        }

        /// <summary>The joystick held sideways (1 right, -1 left, 0 let go).</summary>
        public static void Stick(float h) => ETCInput.SetAxis("Horizontal", h);

        public static void Press(string button, float seconds)
        {
            ETCInput.SetButton(button, true);
            Engine.RunFor(seconds);
            ETCInput.SetButton(button, false);
            Engine.RunFrames(2);
        }
    }
}
