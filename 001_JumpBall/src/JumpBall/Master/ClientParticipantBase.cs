/*
 * Holds the server-side state of one ball, for either a human user or an AI, and runs its game
 * rules. These rules cover pickup totals and levels, the crown held by the top-ranked player, tile
 * ownership, the jump timing and landing attack, damage, death and reborn. Network callbacks enter
 * through the BallView setter and the constructor's update hook. Every outcome goes through
 * BallStateMachine: most actions first ask CheckState for their event and do nothing if it is
 * refused. Results reach clients as RPCs on BallView, so BallView must be assigned before any
 * setter or action that sends one. Shared game data such as the crown holder, the participant
 * dictionaries and the map is read and written through ClientGameController.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using JumpBall.MasterClientShare;
using JumpBall.Utils;

namespace JumpBall.Master
{
    public abstract class ClientParticipantBase : PluginReferenceBase
    {
        /// <summary>
        /// One record per death. It holds the server timestamp, in milliseconds, at which the ball
        /// was killed or fell.
        /// </summary>
        public class DeadInfo
        {
            public int deadTime;
            public DeadInfo(int _deadTime)
            {
                deadTime = _deadTime;
            }
        }

        /// <summary>
        /// Logger for this class.
        /// </summary>
        public Logger Logger = LogManager.GetLogger(typeof(ClientParticipantBase));
        /// <summary>
        /// The tile the ball is currently standing on, or null when it is off the board or off the
        /// map. UpdateCurrentTile keeps it in step with the tile's ballList.
        /// </summary>
        public ClientTileController CurrentStayTileController;
        public BallStateMachine BallStateMachine = new BallStateMachine();
        /// <summary>
        /// Tiles this ball owns. On a kill they pass to the killer, on a fall they are released,
        /// and in both cases the set is then emptied.
        /// </summary>
        public HashSet<ClientTileController> OwnedTileControllers = new HashSet<ClientTileController>();
        public int LastGetCrownTime;
        /// <summary>
        /// Running total, in milliseconds, of every span this ball held the crown. EndOwnCrown adds
        /// to it.
        /// </summary>
        public int TotalKeepCrownTime;
        private int _killedCountInThisRound;
        private int _killedCount;
        private int _diedCount;
        private int _totalBeDamagedCount;
        private int _initiativeEatPickUpCount;
        private int _eatPickUpCountOnSelfTiles;
        private int _pickUpValue;
        private int _level;
        private bool _isDestoryed;
        private byte _playerId;

        /// <summary>
        /// Y position at which the ball rests on a flat tile. The Level setter recomputes it from
        /// the ball's scale and half the tile height.
        /// </summary>
        private float _stayOnFlatYValue;

        private string _playerName;
        private byte _color;
        private string _skinId = string.Empty;
        private string _tileSkinId = string.Empty;

        private bool _isImmortal;

        /// <summary>
        /// Server timestamp, in milliseconds, at which the current immortality span ends.
        /// </summary>
        public int NextUnImmortalTime;

        /// <summary>
        /// Handle of the pending 0.8 second timer that resets the kill streak. Each kill stops it
        /// and starts a new one.
        /// </summary>
        private object _continuouslyKillCountTimer;
        private int _continuouslyKillCount;
        /// <summary>
        /// Direction code from the latest BeDamaged call. It uses the same 0 to 4 codes as
        /// GetBeAttackFlyDirection.
        /// </summary>
        public byte beDamagedFlyDirection;

        // advance skill need data
        public List<DeadInfo> deadInfos = new List<DeadInfo>();

        private float _speed;

        /// <summary>
        /// Start of the 2 second grace period on an enemy tile. Set at construction and reset
        /// whenever the ball steps onto an enemy-colored tile.
        /// </summary>
        private int _startCountDown = ClientPhotonNetwork.ServerTimestamp;
        /// <summary>
        /// Pickup scale factor. EatPickUp multiplies by it and BeKilled divides the dropped count
        /// by it. The default of 1 leaves values unchanged.
        /// </summary>
        public float cheatPickUp = 1;
        /// <summary>
        /// True while the ball stands on a tile of another player's color. Stepping back onto its
        /// own color or the default color clears it.
        /// </summary>
        private bool _isSpending;
        private int _lastSpend = ClientPhotonNetwork.ServerTimestamp;

        /// <summary>
        /// Skill buffs keyed by function id. The keys "1", "3", "4" and "102" are read in this
        /// class. The value is a threshold or level index, truncated to int where it is used.
        /// </summary>
        private Dictionary<string, double> _skillFunctionIdBuff = new Dictionary<string, double>();
        private List<string> _skills = new List<string>();
        private int _lastTimeSetPickUpValue = ClientPhotonNetwork.ServerTimestamp;
        private bool _isPlayerPropertySet;
        /// <summary>
        /// Where the ball last died. Reborn logic uses it, and it starts as a random map position
        /// so it always has a value.
        /// </summary>
        private Vector3 lastDiePosition;

        /// <summary>
        /// Registers the participant under viewID with Dictionary.Add, so a second participant with
        /// the same id throws. It also subscribes Update to the server main loop, and Destory
        /// undoes this.
        /// </summary>
        public ClientParticipantBase(ServerPlugin plugin, int viewID)
            : base(plugin)
        {
            plugin.ClientGameController.PhotonViewIDParticipantDict.Add(viewID, this);
            lastDiePosition = plugin.ClientGameController.ClientMapController.RandomPosition();
            plugin.OnServerMainUpdate += Update;
        }

        private ClientPhotonView _ballView;
        /// <summary>
        /// Assigning a view wires transform updates to OnTransformUpdate and view destruction to
        /// Destory. It then tells all clients the current state machine state.
        /// </summary>
        public ClientPhotonView BallView
        {
            get { return _ballView; }
            set
            {
                value.TransformView.OnUpdate += OnTransformUpdate;
                value.OnDestory += Destory;
                _ballView = value;
                _ballView.RPC("RPCSetServerParticipantState", ReceiverGroup.All, false, BallStateMachine.ActiveState.ToString());
            }
        }
        #region events

        public event OnAttackDelegate OnAttack;

        public event LevelUpdate OnLevelUpdate;
        public event DestoryDelegate OnDestory;
        public event DestoryWithClientParticipantDelegate OnDestroyWithClientParticipant;

        public event BeKilledDelegate OnBeKilled;
        public event BeDamagedDelegate OnBeDamaged;

        public event OnJumpDelegate OnJump;

        public delegate void OnAttackDelegate(UnityEngine.Vector3 position, UnityEngine.Vector4 attackDistance);

        public delegate void LevelUpdate();

        public delegate void DestoryDelegate();

        public delegate void DestoryWithClientParticipantDelegate(ClientParticipantBase clientParticipantBase);

        public delegate void OnJumpDelegate(ClientParticipantBase killer, ClientTileController killerJumpTile);

        public delegate void BeKilledDelegate(ClientParticipantBase killer, ClientTileController killerJumpTile);

        public delegate void BeDamagedDelegate(ClientParticipantBase player, ClientParticipantBase killer, ClientTileController killerJumpTile);

        #endregion

        #region 最高处理局利

        /// <summary>
        /// Closes the current crown span and tells clients its length. Throws if this ball is not
        /// the crown holder, so callers must check first.
        /// </summary>
        public void EndOwnCrown()
        {
            if (ClientGameController.MostPickUpPlayer != this)
            {
                throw new Exception(PlayerName + " doesn't own the crown");
            }
            // Elapsed milliseconds since WinCrown last stamped LastGetCrownTime.
            int keepTime = ClientPhotonNetwork.ServerTimestamp - LastGetCrownTime;
            TotalKeepCrownTime += keepTime;
            if (BallView != null)
            {
                BallView.RPC("RPCEndOwnCrown", ReceiverGroup.All, false, keepTime);
            }
        }

        private void WinCrown()
        {
            LastGetCrownTime = ClientPhotonNetwork.ServerTimestamp;
            BallView.RPC("RPCWinCrown", ReceiverGroup.All, false);
        }

        /// <summary>
        /// Called when the pickup value rises. It takes the crown if no one holds it, or if this
        /// ball outranks the current holder.
        /// </summary>
        public void CheckIfTheMostPickUpPlayer()
        {
            if (ClientGameController.MostPickUpPlayer != null)
            {
                if (ClientGameController.MostPickUpPlayer == this)
                {
                    return;
                }
                // A negative CompareParticipantRank result means this ball ranks ahead of the
                // holder. The old holder's span is closed before the crown is reassigned.
                if (PluginHelper.CompareParticipantRank(this, ClientGameController.MostPickUpPlayer) < 0)
                {
                    ClientGameController.MostPickUpPlayer.EndOwnCrown();
                    ClientGameController.MostPickUpPlayer = this;
                    WinCrown();
                }
            }
            else
            {
                ClientGameController.MostPickUpPlayer = this;
                WinCrown();
            }

        }
        #endregion

        /// <summary>
        /// Each assignment counts as one kill. A jump of more than one over the stored value
        /// throws.
        /// </summary>
        public int KilledCount
        {
            get { return _killedCount; }
            set
            {
                if ((value - _killedCount) > 1)
                {
                    throw new Exception("killedCount can only increase 1 per time");
                }
                _killedCount = value;

                // Kills since the last death, or since the last hit from a ball of a different
                // color. The kill audio uses this count.
                _killedCountInThisRound++;

                // Restarts the 0.8 second streak window. If another kill lands before it fires,
                // the streak keeps growing; otherwise CountinuoslyKill resets it to 0.
                Plugin.StopTimer(_continuouslyKillCountTimer);
                _continuouslyKillCount++;
                _continuouslyKillCountTimer = Plugin.CreateOneTimeTimer(CountinuoslyKill, 0.8f);

                // The first kill of a round plays audio only while the ball has never been damaged
                // and never died. The second and later kills always play it, passing the round
                // count.
                if (_killedCountInThisRound == 1)
                {
                    if (TotalBeDamagedCount == 0 && DiedCount == 0)
                    {
                        BallView.RPC("RPCPlayKillAudio", ReceiverGroup.All, false, _killedCountInThisRound);
                    }
                }
                else
                {
                    BallView.RPC("RPCPlayKillAudio", ReceiverGroup.All, false, _killedCountInThisRound);
                }
            }
        }

        public int DiedCount
        {
            get { return _diedCount; }
        }

        public int TotalBeDamagedCount
        {
            get { return _totalBeDamagedCount; }
        }

        public int LastTimeSetPickUpValue
        {
            get { return _lastTimeSetPickUpValue; }
        }

        /// <summary>
        /// Setting the value recomputes the level, moves the crown and tells clients. It sends an
        /// RPC on every set, so BallView must exist.
        /// </summary>
        public int PickUpValue
        {
            get { return _pickUpValue; }
            set
            {
                // Timestamp of this set, in milliseconds. LastTimeSetPickUpValue exposes it.
                _lastTimeSetPickUpValue = ClientPhotonNetwork.ServerTimestamp;

                int oldPickUpValue = _pickUpValue;
                _pickUpValue = value;
                // Zero resets the level first, so the loop below climbs from level 0 again.
                if (value == 0)
                {
                    Level = 0;
                }
                // Raises the level one step at a time while the pickups counted toward the current
                // level meet that level's requirement. A large gain can pass several levels in one
                // set.
                while (PickUpToLevelUtility.CurrentLevelPickUpCount(PickUpValue, Level) >= PickUpToLevelUtility.CurrentLevelUpNeedCount(Level))
                {
                    Level++;
                }
                // If the count for the current level is negative, the value fell below the level's
                // threshold. The level then drops by a single step.
                if (PickUpToLevelUtility.CurrentLevelPickUpCount(PickUpValue, Level) < 0)
                {
                    Level--;
                }


                // A gain can only win the crown and a loss can only lose it. An unchanged value
                // leaves the crown alone.
                if (oldPickUpValue < _pickUpValue)
                {
                    CheckIfTheMostPickUpPlayer();
                }
                else if (oldPickUpValue > _pickUpValue)
                {
                    CheckIfLoseCrown();
                }

                BallView.RPC("RPCUpdatePickUpValue", ReceiverGroup.All, false, _pickUpValue);
            }
        }

        /// <summary>
        /// Position, rotation and scale read and write BallView's transform in local space. They
        /// require BallView to be set.
        /// </summary>
        public Vector3 Position
        {
            get { return BallView.TransformView.LocalPosition; }
            set { BallView.TransformView.LocalPosition = value; }
        }

        public Quaternion Rotation
        {
            get { return BallView.TransformView.LocalRotation; }
            set { BallView.TransformView.LocalRotation = value; }
        }

        public Vector3 Scale
        {
            get { return BallView.TransformView.LocalScale; }
            set { BallView.TransformView.LocalScale = value; }
        }

        /// <summary>
        /// Private setter. Only the PickUpValue setter changes the level. Each change rescales the
        /// ball, updates the resting height and raises OnLevelUpdate.
        /// </summary>
        public int Level
        {
            get { return _level; }
            private set
            {
                _level = value;
                Scale = PickUpToLevelUtility.GetScaleByLevel(Level);
                // Half the new scaled height plus half a tile. For example, a scale y of 1 gives
                // 0.5 + HALF_TILE_HEIGHT.
                _stayOnFlatYValue = BallView.TransformView.LocalScale.y / 2 + ParametersManager.HALF_TILE_HEIGHT;
                if (OnLevelUpdate != null)
                {
                    OnLevelUpdate();
                }
            }
        }

        public void Update()
        {
            CheckIfSpendPickUpOnOthersTile();
        }

        public void OnTransformUpdate()
        {
            CheckIfFallDie();
            UpdateCurrentTile();
        }

        /// <summary>
        /// Runs when the ball's view is destroyed. It marks the ball destroyed, which makes
        /// IsOnBoard false, settles the crown, frees its tile and unregisters it. Owned tiles lose
        /// their owner, listeners are raised, and every handler hooked up in the constructor and
        /// the BallView setter is unhooked.
        /// </summary>
        public void Destory()
        {
            _isDestoryed = true;
            CheckIfLoseCrown();
            ClearCurrentStayTile();
            // Unregisters by BallView.ViewID, while the constructor registered by its viewID
            // argument. The two must be the same id.
            Plugin.ClientGameController.PhotonViewIDParticipantDict.Remove(BallView.ViewID);

            foreach (ClientTileController ptc in OwnedTileControllers)
            {
                ptc.Owner = null;
            }
            if (this is ClientUserParticipant)
            {
                Plugin.ClientGameController.GameLogic.DestoryUserPlayer((this as ClientUserParticipant).User);
            }
            if (OnDestory != null)
            {
                OnDestory();
            }
            if (OnDestroyWithClientParticipant != null)
            {
                OnDestroyWithClientParticipant(this);
            }
            //释放事件
            BallView.TransformView.OnUpdate -= OnTransformUpdate;
            // Unhooking the view and main loop handlers stops later transforms or ticks from
            // reaching a destroyed participant.
            BallView.OnDestory -= Destory;
            Plugin.OnServerMainUpdate -= Update;

            if (this is ClientAIParticipant)
            {
                ClientAIParticipant aip = this as ClientAIParticipant;
                aip.ClientAIController.AIUnitSensorManager.StopSense();
            }
        }

        public byte PlayerId
        {
            get { return _playerId; }
        }

        /// <summary>
        /// 站在平地上球体的高度
        /// </summary>
        public float StayOnFlatYValue
        {
            // Updated by the Level setter, and used by RequireReborn to place AI balls.
            get { return _stayOnFlatYValue; }
        }

        public string PlayerName
        {
            get { return _playerName; }
        }
        /// <summary>
        /// 颜色Id
        /// </summary>
        public byte Color
        {
            get { return _color; }
        }

        public string SkinId
        {
            get { return _skinId; }
        }

        public string TileSkinId
        {
            get { return _tileSkinId; }
        }
        public bool IsImmortal
        {
            get { return _isImmortal; }
        }
        /// <summary>
        /// Makes the ball immortal for durationSecond seconds, using a one-time timer to clear the
        /// flag.
        /// </summary>
        private void SetImmortal(float durationSecond)
        {
            _isImmortal = true;

            float immortalTime = durationSecond;
            // With a negative duration the flag is set and the method returns, without a timer or
            // an end time.
            if (immortalTime < 0)
            {
                return;
            }

            // End time in milliseconds. For example, 3 seconds at server time 10000 gives 13000.
            NextUnImmortalTime = ClientPhotonNetwork.ServerTimestamp + (int)((immortalTime) * 1000);
            Plugin.CreateOneTimeTimer(() =>
            {
                _isImmortal = false;

            }, immortalTime);
        }

        /// <summary>
        /// True only after the game started for this ball, before game over, while not dead and
        /// while not destroyed.
        /// </summary>
        public bool IsOnBoard
        {
            get { return IsStartGame && !Plugin.ClientGameController.IsGameOver && BallStateMachine.ActiveState != BallStateMachine.DeadState && !_isDestoryed; }
        }

        public bool IsStartGame
        {
            get { return BallStateMachine.ActiveState != BallStateMachine.WaitForStartState; }
        }

        #region public methord

        /// <summary>
        /// A ball can be attacked once it has started and while it is not immortal and the game is
        /// running. The state machine must also accept either the death event or the damage event.
        /// </summary>
        public bool CheckIfCanBeAttacked()
        {
            return IsStartGame && !_isImmortal && !ClientGameController.IsGameOver &&
                (BallStateMachine.CheckState(this, new AbstractFSM.StateEventArgs(BallStateMachine.EVENT_CHANGE_TO_DEAD)) ||
                BallStateMachine.CheckState(this, new AbstractFSM.StateEventArgs(BallStateMachine.ON_BE_DAMAGED)));
        }

        /// <summary>
        /// Timer callback that ends a kill streak.
        /// </summary>
        private void CountinuoslyKill()
        {
            _continuouslyKillCount = 0;
        }


        /// <summary>
        /// Returns a code for which side the attacker came from. 1 means the attacker is toward -x,
        /// 2 toward +x, 3 toward -z, 4 toward +z, and 0 means none.
        /// </summary>
        private byte GetBeAttackFlyDirection(ClientParticipantBase killer, ClientTileController killerJumpTile)
        {
            byte direction = 0;
            // On a shared tile the larger axis of the offset decides; ties go to x. For example,
            // the killer at (1,0,0.5) relative to the victim gives 2.
            if (CurrentStayTileController == killerJumpTile)
            {
                Vector3 pos = killer.Position - Position;
                if (Math.Abs(pos.x) >= Math.Abs(pos.z))
                {
                    if (pos.x >= 0)
                    {
                        direction = 2;
                    }
                    else
                    {
                        direction = 1;
                    }

                }
                else if (pos.z >= 0)
                {
                    direction = 4;
                }
                else
                {
                    direction = 3;
                }
            }
            else if (CurrentStayTileController.Position.x - killerJumpTile.Position.x > 0.5)
            {
                // On different tiles the tile centers are compared, x first, with a 0.5 margin. A
                // victim tile at x = 3 and a killer tile at x = 2 gives 1. Tiles within 0.5 on
                // both axes give 0.
                direction = 1;
            }
            else if (CurrentStayTileController.Position.x - killerJumpTile.Position.x < -0.5)
            {
                direction = 2;
            }
            else if (CurrentStayTileController.Position.z - killerJumpTile.Position.z > 0.5)
            {
                direction = 3;
            }
            else if (CurrentStayTileController.Position.z - killerJumpTile.Position.z < -0.5)
            {
                direction = 4;
            }
            return direction;
        }

        /// <summary>
        /// Handles a kill by another ball. It does nothing unless the state machine accepts the
        /// death event.
        /// </summary>
        public void BeKilled(ClientParticipantBase killer, ClientTileController killerJumpTile)
        {
            if (!BallStateMachine.CheckState(this, new AbstractFSM.StateEventArgs(BallStateMachine.EVENT_CHANGE_TO_DEAD)))
            {
                return;
            }
            // Credits the killer first, which may play its kill audio and restart its streak
            // timer.
            killer.KilledCount++;
            _diedCount++;
            DeadInfo _deadInfo = new DeadInfo(ClientPhotonNetwork.ServerTimestamp);
            deadInfos.Add(_deadInfo);
            byte direction = GetBeAttackFlyDirection(killer, killerJumpTile);

            //玩家影子播放幽灵动画和裂开动画
            BallView.RPC("RPCBeKilled", ReceiverGroup.All, false, killer.PlayerId, direction);

            // Drops this ball's pickups divided by cheatPickUp, with a minimum of 4. For example,
            // 10 with factor 1 drops 10, while 2 still drops 4.
            int pickUpExplosionCount = (int)(PickUpValue / cheatPickUp);

            if (pickUpExplosionCount < 4)
            {
                pickUpExplosionCount = 4;
            }

            // Uses the current tile before SetDieStatus clears it below.
            ClientGameController.ClientPickUpController.GeneratePickUp(CurrentStayTileController, pickUpExplosionCount);

            // Every owned tile changes to the killer and joins the killer's set. This ball's set
            // is emptied afterwards, because removing items while iterating would throw.
            foreach (ClientTileController ptc in OwnedTileControllers)
            {
                ptc.ChangeOwner(killer);
                killer.AddTile(ptc);
            }
            ClearTiles();

            // Resets the pickups to 0 through the setter, so the level drops to 0 and the crown
            // may pass on. This happens before the state changes to dead.
            SetDieStatus();

            BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.EVENT_CHANGE_TO_DEAD));

            if (OnBeKilled != null)
            {
                OnBeKilled(killer, killerJumpTile);
            }
        }

        public void AddTile(ClientTileController tile)
        {
            OwnedTileControllers.Add(tile);
        }

        public void RemoveTile(ClientTileController tile)
        {
            OwnedTileControllers.Remove(tile);
        }

        public void ClearTiles()
        {
            OwnedTileControllers.Clear();
        }

        /// <summary>
        /// Handles a hit that damages the ball without killing it. It does nothing unless the state
        /// machine accepts the damage event.
        /// </summary>
        public void BeDamaged(ClientParticipantBase killer, ClientTileController killerJumpTile)
        {
            if (!BallStateMachine.CheckState(this, new AbstractFSM.StateEventArgs(BallStateMachine.ON_BE_DAMAGED)))
            {
                return;
            }
            beDamagedFlyDirection = GetBeAttackFlyDirection(killer, killerJumpTile);
            // A hit from a ball of a different color ends this ball's kill round, just as a death
            // does.
            if (killer.Color != Color)
            {
                _killedCountInThisRound = 0;
            }
            _totalBeDamagedCount++;
            BallView.RPC("RPCBeDamaged", ReceiverGroup.All, false, killer.PlayerId, beDamagedFlyDirection);

            if (OnBeDamaged != null)
            {
                OnBeDamaged(this, killer, killerJumpTile);
            }
            // The damage state lasts 1 second, then STIFFEN follows. After a further 0.1 s for
            // user balls or 0.2 s for others, the ball can be attacked again.
            BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.ON_BE_DAMAGED));

            Plugin.CreateOneTimeTimer(() =>
            {
                BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.STIFFEN));
                float sec;
                if (this is ClientUserParticipant)
                {
                    sec = 0.1f;
                }
                else
                {
                    sec = 0.2f;
                }
                Plugin.CreateOneTimeTimer(() =>
                {
                    BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.CAN_BE_ATTACK_AFTER_STIFFEN));
                }
                , sec);

            }
            , 1f);
        }
        /// <summary>
        /// Called when the pickup value drops and on destroy. It finds the best-ranked participant
        /// in PlayerIdParticipantDict and, if that is not this ball, passes the crown.
        /// </summary>
        private void CheckIfLoseCrown()
        {
            if (ClientGameController.MostPickUpPlayer == this)
            {
                // The first entry starts as the leader. Later entries replace it only when ranked
                // strictly ahead, so a tie keeps the earlier one.
                ClientParticipantBase winner = null;
                foreach (ClientParticipantBase ptc in ClientGameController.PlayerIdParticipantDict.Values)
                {
                    if (winner == null || PluginHelper.CompareParticipantRank(ptc, winner) < 0)
                    {
                        winner = ptc;
                    }
                }
                if (winner != this)
                {
                    EndOwnCrown();
                    ClientGameController.MostPickUpPlayer = winner;
                    // With an empty dictionary the winner is null, and the crown is left
                    // unassigned.
                    if (winner != null)
                    {
                        winner.WinCrown();
                    }
                }
            }
        }

        /// <summary>
        /// 设置死亡状态
        /// </summary>
        private void SetDieStatus()
        {
            // Stores the death spot for the reborn logic, then clears this life's pickups, round
            // kills, skill counters and tile.
            lastDiePosition = Position;
            PickUpValue = 0;
            _killedCountInThisRound = 0;
            _initiativeEatPickUpCount = 0;
            _eatPickUpCountOnSelfTiles = 0;
            ClearCurrentStayTile();
        }

        /// <summary>
        /// Kills the ball for leaving the map. The state machine must accept the fall event, and
        /// nothing happens after game over.
        /// </summary>
        public void FallDie()
        {
            if (!BallStateMachine.CheckState(this, new AbstractFSM.StateEventArgs(BallStateMachine.EVENT_FALL_DIE)) ||
                Plugin.ClientGameController.IsGameOver)
            {
                return;
            }

            byte direction = GetFallDieDirection();

            BallView.RPC("RPCFallDie", ReceiverGroup.All, false, direction);

            // Unlike a kill, owned tiles are released with no owner and no pickups are dropped.
            foreach (ClientTileController ptc in OwnedTileControllers)
            {
                ptc.ChangeOwner(null);
            }
            ClearTiles();

            SetDieStatus();

            deadInfos.Add(new DeadInfo(ClientPhotonNetwork.ServerTimestamp));
            BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.EVENT_FALL_DIE));
        }

        /// <summary>
        /// Returns the map edge crossed. 0 is +x, 1 is -x, 2 is +z and 3 is -z. The x checks come
        /// first, so a corner exit reports x. A ball still inside the bounds also returns 0.
        /// </summary>
        private byte GetFallDieDirection()
        {
            ClientMapController cmc = Plugin.ClientGameController.ClientMapController;
            float width = cmc.MapSizeMaxX;
            float height = cmc.MapSizeMaxZ;
            if (this.Position.x >= width)
            {
                return 0;
            }
            if (this.Position.x <= -width)
            {
                return 1;
            }

            if (this.Position.z >= height)
            {
                return 2;
            }

            if (this.Position.z <= -height)
            {
                return 3;
            }
            return 0;
        }

        public float speed
        {
            get { return _speed; }
        }

        /// <summary>
        /// Sets the walk speed from the color of the tile the ball is on. Its own color gives 3,
        /// the default color gives 2 and any other color gives 1, being the base value doubled.
        /// </summary>
        private void ChangeSpeed(byte goingToUpdateTileColor)
        {
            float walkSpeed = 0;
            if (goingToUpdateTileColor == this.Color)
            {
                walkSpeed = 1.5f;
            }
            else if (goingToUpdateTileColor == ClientTileController.DefaultColor)
            {
                walkSpeed = 1f;
            }
            else
            {
                walkSpeed = 0.5f;
            }

            _speed = walkSpeed * 2;
        }

        /// <summary>
        /// Moves the ball from its old tile's ballList to the tile under its position, and updates
        /// the speed when the tile changes. Off the board it only clears the tile.
        /// </summary>
        private void UpdateCurrentTile()
        {
            if (!IsOnBoard)
            {
                ClearCurrentStayTile();
                return;
            }

            ClientMapController cmc = Plugin.ClientGameController.ClientMapController;
            ClientTileController newTile = cmc.GetTileWithCoordinate(BallView.TransformView.LocalPosition);

            // Work happens only on a change of tile, so standing still does not touch the speed or
            // the lists.
            if (newTile != CurrentStayTileController)
            {
                if (newTile != null)
                {
                    ChangeSpeed(newTile.Color);
                }

                // Leaves the old tile's list before joining the new one. The Contains check keeps
                // the ball from being added twice.
                ClearCurrentStayTile();
                if (newTile != null && !newTile.ballList.Contains(this))
                {
                    newTile.ballList.Add(this);
                }
                CurrentStayTileController = newTile;
            }
        }

        /// <summary>
        /// 清除现在的块
        /// </summary>
        private void ClearCurrentStayTile()
        {
            if (CurrentStayTileController != null)
            {
                if (CurrentStayTileController.ballList.Contains(this))
                {
                    CurrentStayTileController.ballList.Remove(this);
                }
                CurrentStayTileController = null;
            }
        }

        /// <summary>
        /// Runs every server tick. While the ball stands on another player's color it gets a 2
        /// second grace period, then loses 2 pickups each time more than 1 second has passed since
        /// the last loss.
        /// </summary>
        private void CheckIfSpendPickUpOnOthersTile()
        {
            if (!IsOnBoard || IsImmortal)
            {
                return;
            }
            if (CurrentStayTileController != null)
            {
                // Only the first tick on an enemy tile starts the grace period. Later ticks keep
                // the original start.
                if (CurrentStayTileController.Color != this.Color
                    && CurrentStayTileController.Color != ClientTileController.DefaultColor && !_isSpending)
                {
                    _isSpending = true;
                    _startCountDown = ClientPhotonNetwork.ServerTimestamp;
                }
                if (CurrentStayTileController.Color == this.Color ||
                    CurrentStayTileController.Color == ClientTileController.DefaultColor)
                {
                    _isSpending = false;
                }

                if (_isSpending)
                {
                    // A current time below the start counts as elapsed too, so a timestamp that
                    // moves backward does not stall the spending.
                    if (ClientPhotonNetwork.ServerTimestamp < _startCountDown || ClientPhotonNetwork.ServerTimestamp - _startCountDown > 2000)
                    {
                        if (ClientPhotonNetwork.ServerTimestamp < _lastSpend || ClientPhotonNetwork.ServerTimestamp - _lastSpend > 1000)
                        {
                            _lastSpend = ClientPhotonNetwork.ServerTimestamp;

                            // For example, entering at t = 0 with 5 pickups costs 2 at about t =
                            // 2001 ms and 2 more about a second later. The final 1 then goes
                            // straight to 0. Each loss goes through the PickUpValue setter.
                            if (PickUpValue > 0)
                            {
                                if (PickUpValue >= 2)
                                {
                                    PickUpValue -= 2;
                                }
                                else
                                {
                                    PickUpValue = 0;
                                }
                            }
                        }
                    }
                }
            }
        }

        public Dictionary<string, double> SkillFunctionIdBuff
        {
            get { return _skillFunctionIdBuff; }
        }

        public List<string> Skills
        {
            get { return _skills; }
        }

        /// <summary>
        /// Stores the references to the given buff dictionary and skill list, then runs the basic
        /// setup. SkillFunctionIdBuff and Skills then hold what the caller passed.
        /// </summary>
        public void InitParticipant(byte playerId, byte color, string playerName, string skinId, string tileSkinId, Dictionary<string, double> skillFunctionIdBuff, List<string> skills)
        {
            _skillFunctionIdBuff = skillFunctionIdBuff;
            _skills = skills;
            InitParticipant(playerId, color, playerName, skinId, tileSkinId);
        }

        public bool IsPlayerPropertySet
        {
            get { return _isPlayerPropertySet; }
        }

        /// <summary>
        /// Sets identity and looks, clears the death history and sends the properties to the
        /// relevant clients.
        /// </summary>
        public void InitParticipant(byte playerId, byte color, string playerName, string skinId, string tileSkinId)
        {
            _isPlayerPropertySet = true;
            _playerId = playerId;
            _color = color;
            _playerName = playerName;
            _skinId = skinId;
            _tileSkinId = tileSkinId;
            deadInfos.Clear();
            List<int> actorIds = new List<int>();

            // Recipients are users whose game has started, plus the user whose PlayerId matches
            // this one.
            foreach (ClientUserParticipant upc in Plugin.ClientGameController.UserPlayerIdParticipantDict.Values)
            {
                if (upc.IsStartGame || upc.PlayerId == PlayerId)
                {
                    actorIds.Add(upc.User.ActorId);
                }
            }
            // If no one qualifies, no RPC is sent. The fields are set either way.
            if (actorIds.Count > 0)
            {
                BallView.RPC("RPCSetPlayerProperty", actorIds.ToArray(), playerId, color, playerName, skinId, tileSkinId,
                     SkillFunctionIdBuff, Skills.ToArray());
            }
        }

        /// <summary>
        /// Adds the pickup on the tile at the given position and clears it. It does nothing when
        /// the ball is off the board or the tile has no pickup.
        /// </summary>
        public void EatPickUp(Vector3 position)
        {
            if (!IsOnBoard)
            {
                return;
            }

            ClientTileController tile = Plugin.ClientGameController.ClientMapController.GetTileWithCoordinate(position);
            if (tile.PickUp == null)
            {
                return;
            }
            int pv = tile.PickUp.Value;

            int extraEatCount = pv;


            // Skill "1" adds one bonus per threshold crossed. For example, with threshold 5, a
            // count of 3 and a pickup of 4, the count goes to 7, 7/5 = 1 beats 3/5 = 0, and the
            // gain is 5.
            if (SkillFunctionIdBuff.ContainsKey("1"))
            {
                double skillValue = SkillFunctionIdBuff["1"];
                if ((int)skillValue > 0)
                {
                    int oldStep = _initiativeEatPickUpCount / (int)skillValue;
                    _initiativeEatPickUpCount += pv;
                    if (_initiativeEatPickUpCount / (int)skillValue > oldStep)
                    {
                        extraEatCount += _initiativeEatPickUpCount / (int)skillValue - oldStep;
                    }
                }
            }
            // Skill "102" works the same way, but counts only pickups eaten on tiles this ball
            // owns.
            if (SkillFunctionIdBuff.ContainsKey("102"))
            {
                if (tile.Owner == this)
                {
                    double skillValue = SkillFunctionIdBuff["102"];
                    if ((int)skillValue > 0)
                    {
                        int step = _eatPickUpCountOnSelfTiles / (int)skillValue;
                        _eatPickUpCountOnSelfTiles += pv;
                        if (_eatPickUpCountOnSelfTiles / (int)skillValue > step)
                        {
                            extraEatCount += _eatPickUpCountOnSelfTiles / (int)skillValue - step;
                        }
                    }
                }
            }

            // Gains up to 10000 are scaled by cheatPickUp and truncated to int. Larger gains are
            // added unscaled.
            if (extraEatCount <= 10000)
            {
                PickUpValue += (int)(extraEatCount * cheatPickUp);
            }
            else
            {
                PickUpValue += extraEatCount;
            }

            Plugin.ClientGameController.ClientPickUpController.ClearPickUp(tile);
        }

        /// <summary>
        /// Brings a dead ball back, with 3 seconds of immortality, if the state machine accepts the
        /// reborn event.
        /// </summary>
        public void RequireReborn()
        {
            if (!BallStateMachine.CheckState(this, new AbstractFSM.StateEventArgs(BallStateMachine.REBORN)))
            {
                return;
            }
            SetImmortal(3);

            Vector3 pos;

            // The spawn choice, in order: guide mode uses a fixed spot at (-5,0,0); an AR user
            // uses RandomPosition around the last death with 5; skill "4" uses the death spot if
            // it is on the map, or else RandomPosition with 1; otherwise a random position.
            if (ClientGameController.GameMode == GameMode.Guide)
            {
                pos = new UnityEngine.Vector3(-5f, 0, 0);
            }
            else if (ClientGameController.IsAR && this is ClientUserParticipant)
            {
                pos = ClientGameController.ClientMapController.RandomPosition(lastDiePosition, 5);
            }
            else if (SkillFunctionIdBuff.ContainsKey("4"))
            {
                if (ClientGameController.ClientMapController.IsPositionInMap(lastDiePosition))
                {
                    pos = lastDiePosition;
                }
                else
                {
                    pos = ClientGameController.ClientMapController.RandomPosition(lastDiePosition, 1);
                }
            }
            else
            {
                pos = Plugin.ClientGameController.ClientMapController.RandomPosition();
            }

            // Snaps the spot to its tile's position and lifts it to a height of 4.
            pos = Plugin.ClientGameController.ClientMapController.GetTileWithCoordinate(pos).Position;
            pos.y = 4f;

            // Skill "3" starts the new life at that level's total pickup count. This is set before
            // AI placement, so StayOnFlatYValue already matches the new level.
            if (SkillFunctionIdBuff.ContainsKey("3"))
            {
                PickUpValue = PickUpToLevelUtility.LevelsNeedTotalCount[(int)SkillFunctionIdBuff["3"]];
            }
            // AI balls are put on the ground at once and change state after 0.7 seconds. Other
            // balls are placed at height 4 and change state right away.
            if (this is ClientAIParticipant)
            {
                pos.y = StayOnFlatYValue;
                Position = pos;
                Plugin.CreateOneTimeTimer(() =>
                {
                    BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.REBORN));
                    UpdateCurrentTile();
                }
                , 0.7f);
            }
            else
            {
                Position = pos;
                BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.REBORN));
                UpdateCurrentTile();
            }
            // Pushes the view update before the reborn RPC, which carries the chosen position.
            Plugin.PluginHelper.RunViewUpdate();
            BallView.RPC("RPCReborn", ReceiverGroup.All, false, pos);
        }

        /// <summary>
        /// Starts a jump if the state machine allows it, tells clients, raises OnJump for a ball on
        /// a tile, and schedules an automatic EndJump.
        /// </summary>
        public void Jump()
        {
            if (!BallStateMachine.CheckState(this, new AbstractFSM.StateEventArgs(BallStateMachine.CHANGE_TO_JUMP_PRESSED)))
            {
                return;
            }
            BallView.RPC("RPCJump", ReceiverGroup.All, false);

            BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.CHANGE_TO_JUMP_PRESSED));
            if (OnJump != null && CurrentStayTileController != null)
            {
                OnJump(this, CurrentStayTileController);
            }
            // The longest hold grows with the level. Level 0 gives 0.08 s, level 4 gives 0.72 s,
            // level 5 gives 0.85 s, and any higher level gives 0.888 s.
            float endMaxEndJumpSeconds;
            if (Level < 5)
            {
                endMaxEndJumpSeconds = 0.08f + 0.16f * Level;
            }
            else if (Level == 5)
            {
                endMaxEndJumpSeconds = 0.08f + 0.16f * Level - 0.03f;
            }
            else
            {
                endMaxEndJumpSeconds = 0.888f;
            }
            // The handle is kept so that an earlier EndJump call can cancel this automatic end.
            _maxHeightJumpEndTimer = Plugin.CreateOneTimeTimer(() =>
            {
                EndJump((int)(endMaxEndJumpSeconds * 1000));
            }, endMaxEndJumpSeconds);
        }

        /// <summary>
        /// Ends the jump.
        /// </summary>
        /// <param name="pressJumpDurationMs">Press jump duration ms.</param>
        public void EndJump(int pressJumpDurationMs)
        {
            // Ends the press phase, from input or the automatic timer, if the state machine
            // accepts the jumping event. It then schedules the top, the landing attack and the end
            // of the stiffen period.
            if (!BallStateMachine.CheckState(this, new AbstractFSM.StateEventArgs(BallStateMachine.CHANGE_TO_JUMPING)))
            {
                return;
            }
            // Holds above 888 ms become 888. Holds below 80 ms become 60.
            if (pressJumpDurationMs > 888)
            {
                pressJumpDurationMs = 888;
            }
            else if (pressJumpDurationMs < 80)
            {
                pressJumpDurationMs = 60;
            }
            // Cancels the automatic end so the jump does not end twice.
            Plugin.StopTimer(_maxHeightJumpEndTimer);

            BallView.RPC("RPCEndJump", ReceiverGroup.All, false);
            BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.CHANGE_TO_JUMPING));
            // t_p is the hold time in seconds, and h1 is the height gained while holding. For
            // example, t_p = 0.5 gives h1 = 4 - 1.125 = 2.875.
            double t_p = pressJumpDurationMs / 1000.0;
            double h1 = 8 * t_p - 4.5 * t_p * t_p;

            // Remaining upward speed. For t_p = 0.5 it is 3.5.
            double tv0 = 8.0 - 9 * t_p;

            // Time to reach the top with deceleration 20. For t_p = 0.5 it is 0.175 s, and the
            // extra rise is 0.6125 - 0.30625 = 0.30625, so the peak is 3.18125.
            double tFrameRate = tv0 / 20;
            double tReachTop = tv0 * tFrameRate - 10 * tFrameRate * tFrameRate;
            double tHeightMax = h1 + tReachTop;
            // Initial fall speed is 8 plus the level, capped at maxAttackLevel.
            double h = Level < ParametersManager.maxAttackLevel ? 8 + Level : 8 + ParametersManager.maxAttackLevel;
            // Solves 10·t² + h·t = peak for the fall time. For the peak 3.18125 and h = 8, that is
            // (-8 + √191.25) / 20 ≈ 0.29 s, so the landing fires about 0.47 s after release.
            double tDown = (-h + Math.Sqrt(h * h + tHeightMax * 4 * 10)) / 10 / 2;

            Plugin.CreateOneTimeTimer(JumpReachTop, (float)tFrameRate);
            Plugin.CreateOneTimeTimer(() =>
            {
                // On landing, the attack uses a square reach built from the hold time and the
                // capped level. User balls stiffen 0.1 s less than others.
                BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.CHANGE_TO_BEFORE_FALLING));

                float currentStiffenTime = ParticipantUtils.CalcStiffeDuration((float)t_p);

                if (this is ClientUserParticipant)
                {
                    currentStiffenTime = currentStiffenTime - 0.1f;
                }
                int level = Level;
                if (Level > ParametersManager.maxAttackLevel)
                {
                    level = ParametersManager.maxAttackLevel;
                }
                int len = ParticipantUtils.CalcLenWithFallSpeed((float)t_p, level);
                Vector4 fv4 = new Vector4(len, len, len, len);
                FallToFlipTiles(Position, fv4);

                // After the stiffen period, jumping is allowed again if the state machine agrees.
                // The speed is refreshed first, because the tile may have changed color during the
                // jump.
                Plugin.CreateOneTimeTimer(() =>
                {
                    if (!BallStateMachine.CheckState(this, new AbstractFSM.StateEventArgs(BallStateMachine.CAN_JUMP_NOW_AFTER_STIFFEN)))
                    {
                        return;
                    }
                    if (CurrentStayTileController != null)
                    {
                        ChangeSpeed(CurrentStayTileController.Color);
                    }
                    BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.CAN_JUMP_NOW_AFTER_STIFFEN));
                }, currentStiffenTime);
            }, (float)(tFrameRate + tDown));
        }

        public event Action OnJumpReachTop;
        /// <summary>
        /// Raised when the jump reaches its top, tFrameRate seconds after EndJump.
        /// </summary>
        private void JumpReachTop()
        {
            if (OnJumpReachTop != null)
            {
                OnJumpReachTop();
            }
        }

        /// <summary>
        /// Starts play for this ball. It stamps the start time and sets the opening pickups from
        /// skill "3", or 0 without it. It then grants immortality, starts AI sensing and enters the
        /// game state.
        /// </summary>
        public void StartGame()
        {
            PlayerStartGameTime = ClientPhotonNetwork.ServerTimestamp;
            if (SkillFunctionIdBuff.ContainsKey("3"))
            {
                PickUpValue = PickUpToLevelUtility.LevelsNeedTotalCount[(int)SkillFunctionIdBuff["3"]];
            }
            else
            {
                PickUpValue = 0;
            }
            // Guide mode gives no immortality, AR gives 3 s, and other modes give the freeze time
            // plus 3 s.
            if (ClientGameController.GameMode == GameMode.Guide)
            {
            }
            else if (ClientGameController.IsAR)
            {
                SetImmortal(3);
            }
            else
            {
                SetImmortal(ParametersManager.freezeMilliSeconds / 1000.0f + 3);
            }
            if (this is ClientAIParticipant)
            {
                ClientAIParticipant caip = (this as ClientAIParticipant);
                caip.ClientAIController.AIUnitSensorManager.StartSense();
            }
            BallStateMachine.ChangeState(this, new AbstractFSM.StateEventArgs(BallStateMachine.EVENT_START_GAME));
            UpdateCurrentTile();
        }

        /// <summary>
        /// Applies a landing attack at the given position through AnalyseFall, then raises
        /// OnAttack. It does nothing while off the board or after game over.
        /// </summary>
        public void FallToFlipTiles(Vector3 position, Vector4 attackDistance)
        {
            if (!IsOnBoard || Plugin.ClientGameController.IsGameOver)
            {
                return;
            }

            Plugin.ClientGameController.AnalyseFall(position, attackDistance, this);

            
            if (OnAttack != null)
                OnAttack(position, attackDistance);
        }

        /// <summary>
        /// Runs on every transform update before the tile update. Outside guide mode, a living ball
        /// whose position is off the map falls and dies.
        /// </summary>
        private void CheckIfFallDie()
        {
            if (Plugin.ClientGameController.GameMode != GameMode.Guide)
            {
                if (BallStateMachine.ActiveState != BallStateMachine.DeadState &&
                !Plugin.ClientGameController.ClientMapController.IsPositionInMap(Position))
                {
                    FallDie();
                }
            }
        }
        #endregion

        /// <summary>
        /// Handle of the automatic jump-end timer set in Jump.
        /// </summary>
        private object _maxHeightJumpEndTimer;
        /// <summary>
        /// Server timestamp, in milliseconds, at which StartGame ran.
        /// </summary>
        public int PlayerStartGameTime;
    }
}
