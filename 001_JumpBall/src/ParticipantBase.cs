using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JumpBall.MasterClientShare;

/// <summary>
/// A ball on this client: the local player's (PlayerMove) or a bot's (AIController). The master
/// decides what happens and tells every ball view through the RPCs below; the ball shows it, keeps
/// the counters the HUD and the results read, and hands the events on to GameController, the
/// loading manager and the HUD. The local ball moves itself, since the master reads its transform.
/// </summary>
public class ParticipantBase : Photon.MonoBehaviour
{
    /// <summary>
    /// Colour byte n (1 to 17) is entry n-1, the same palette the master hands out; 0 is no colour.
    /// </summary>
    public static string[] ColorArray = {
        "ff7372", "ffe15e", "84f15d", "3ccef2", "53f0e2", "b48bfc", "ed74e3", "fd964d", "51a2fd",
        "4ad545", "17d5ae", "4f75ec", "e5b455", "ff8caf", "ffacdc", "eb87fa", "c77c5b"
    };

    public static ParticipantBase GetParticipantBase(GameObject go)
    {
        return go.GetComponent<ParticipantBase>();
    }

    public GameObject mModel;
    public Camera PlayerCamera;
    public Text NameText;
    public GameObject crownModel;
    public Animator crownAnimator;
    public Renderer Renderer;
    public AudioSource aus;
    /// <summary>
    /// The ball's graph, built in BaseAwake: IDLE and MOVE (PlayerMove.Move runs every frame of
    /// MOVE), JUMP from either on ToJump, STOP on ToStop, and BeKilled / FallDie / IDLE set by the
    /// master's RPCs.
    /// </summary>
    public PlayMakerFSM Fsm;

    public bool pressJump;
    public float forceInJump;
    public float pressJumpDuring;
    public float startPressJumpTime;
    public bool playingJumpSound;
    public float speed;

    public byte PlayerId;
    public byte MyColor;
    public string PlayerName = string.Empty;
    public string MySkin = string.Empty;
    public int Level;
    public bool isMine;
    public bool IsPlayerStartPlay;
    public int KilledCount;
    public int DiedCount;
    public int pickUpCount;
    /// <summary>
    /// Server time at which pickUpCount last arrived, the rank tie-break.
    /// </summary>
    public int LastTimeSetPickUpValue;
    /// <summary>
    /// Milliseconds this ball has held the crown, summed from the master's reports.
    /// </summary>
    public int TotalKeepCrownTime;
    public float CurrentLevelPickUpCount;
    public float CurrentLevelUpNeedCount = 1;
    /// <summary>
    /// Who killed this ball last; itself after a fall.
    /// </summary>
    public ParticipantBase killer;
    public bool canEatPickUpWithoutBeAttacked = true;
    /// <summary>
    /// The master's state-machine state for this ball, as last reported.
    /// </summary>
    public string ServerState = string.Empty;

    private PlayerSkinModelController skinModel;
    private float immortalUntil;
    private Vector3 startPosition;

    // Height of the model above the ball's resting point, for jumps and the drop after reborn.
    private Vector3 modelRest;
    private bool inAir;
    private bool airFalling;
    private bool remoteJumpHeld;
    private float airHeight;
    private float airSpeed;

    // Knock-back of the local ball after a hit, frame by frame as the master does it for bots.
    private int knockFrames;
    private byte knockDirection;

    public bool IsImmortal
    {
        get { return Time.time < immortalUntil; }
    }

    private float RestY
    {
        get { return transform.localScale.y / 2 + ParametersManager.HALF_TILE_HEIGHT; }
    }

    public void BaseAwake()
    {
        isMine = GameController.Instance.MyPlayerMove == this;
        transform.SetParent(GameController.Instance.RootPlaneBalls.transform, false);
        modelRest = mModel.transform.localPosition;
        skinModel = GetComponentInChildren<PlayerSkinModelController>();

        if (Fsm == null)
        {
            Fsm = gameObject.AddComponent<PlayMakerFSM>();
        }
        Fsm.Transitions.Clear();
        Fsm.AddTransition("IDLE", "ToMove", "MOVE");
        Fsm.AddTransition("MOVE", "ToIdle", "IDLE");
        Fsm.AddTransition("IDLE", "ToJump", "JUMP", OnJumpPressed);
        Fsm.AddTransition("MOVE", "ToJump", "JUMP", OnJumpPressed);
        string[] states = { "IDLE", "MOVE", "JUMP", "STOP", "BeKilled", "FallDie" };
        for (int i = 0; i < 3; i++)
        {
            Fsm.AddTransition(states[i], "ToStop", "STOP");
        }
        // Any other event leaves the state as it is (PlayerMove sends ToMove or ToIdle every frame).
        foreach (string state in states)
        {
            foreach (string evt in new[] { "ToMove", "ToIdle", "ToJump", "ToStop" })
            {
                Fsm.AddTransition(state, evt, state);
            }
        }
        Fsm.SetState("IDLE");
    }

    public void BaseUpdate()
    {
        if (!isMine)
        {
            return;
        }
        // Move speed as the master sets it: 3 on own colour, 2 on blank tiles, 1 on a rival's.
        TileController tile = GameController.Instance.MapController.getFalledTileWithCoordinate(transform.localPosition);
        speed = tile.Color == MyColor ? 3f : tile.Color == TileController.DefaultColor ? 2f : 1f;
        if (Fsm.ActiveStateName == "MOVE")
        {
            ((PlayerMove)this).Move();
        }
    }

    public void BaseFixedUpdate()
    {
        float dt = Time.fixedDeltaTime;
        if (inAir)
        {
            // The master's jump: up at 8 against gravity 20, less the push of 11 while the jump is
            // held (forceInJump for the local ball), then down from 8 + level (capped) speeding up
            // by 10.
            if (!airFalling)
            {
                airSpeed -= (20f - (isMine ? forceInJump : remoteJumpHeld ? 11f : 0f)) * dt;
                if (airSpeed <= 0)
                {
                    airFalling = true;
                    airSpeed = -(8f + Mathf.Min(Level, ParametersManager.maxAttackLevel));
                }
            }
            else
            {
                airSpeed -= 10f * dt;
            }
            airHeight += airSpeed * dt;
            if (airHeight <= 0)
            {
                airHeight = 0;
                inAir = false;
                playingJumpSound = false;
                if (Fsm.ActiveStateName == "JUMP")
                {
                    Fsm.SetState("IDLE");
                }
            }
            mModel.transform.localPosition = modelRest + Vector3.up * (airHeight / transform.localScale.y);
        }
        if (knockFrames > 0)
        {
            knockFrames--;
            Vector3 direction = knockDirection == 1 ? Vector3.right : knockDirection == 2 ? Vector3.left : knockDirection == 3 ? Vector3.forward : knockDirection == 4 ? Vector3.back : Vector3.zero;
            transform.localPosition += direction * (knockFrames > 24 ? 0.08f : 0.02f + 0.01f * (knockFrames / 5));
        }
    }

    // ToJump's action in the ball's graph: the press is timed from here and the master told.
    void OnJumpPressed()
    {
        startPressJumpTime = Time.fixedTime;
        CommandReceiver.Instance.SendCommand("Jump", PlayerId);
        StartRise();
        if (aus != null)
        {
            aus.Play();
            playingJumpSound = true;
        }
    }

    void StartRise()
    {
        inAir = true;
        airFalling = false;
        airSpeed = 8f;
    }

    public void InitPlayerBeforeStartGame()
    {
        gameObject.SetActive(true);
        NameText.text = PlayerName;
        transform.localPosition = isMine ? new Vector3(startPosition.x, RestY, startPosition.z) : startPosition;
    }

    public void SendRPCPlayFireworks()
    {
        fireworks.Instance.SendFireworks();
    }

    /// <summary>
    /// Plays a game sound for the local ball, and for the others too when othersToo is set.
    /// </summary>
    public void playGameAudioWithName(string audioName, bool oneShot, bool othersToo)
    {
        if (isMine || othersToo)
        {
            AudioManager.instance.playGameAudioWithName(audioName, oneShot);
        }
    }

    /// <summary>
    /// The camera rides on the ball; at the end it stays where it is.
    /// </summary>
    public void StopCamera()
    {
        PlayerCamera.transform.SetParent(GameController.Instance.RootPlane.transform, true);
    }

    public void ShowGameOverCrownAnimation()
    {
        if (crownModel.activeSelf)
        {
            crownAnimator.Play("GameOver");
        }
    }

    [PunRPC]
    public void RPCSetServerParticipantState(string state)
    {
        ServerState = state;
    }

    [PunRPC]
    public void RPCSetPlayerProperty(byte id, byte color, string playerName, string skinId, string tileSkinId, Dictionary<string, double> skillFunctionIdBuff, string[] skills)
    {
        PlayerId = id;
        MyColor = color;
        PlayerName = playerName;
        MySkin = skinId;
        NameText.text = playerName;
        Color unityColor;
        if (color > 0 && ColorUtility.TryParseHtmlString("#" + ColorArray[color - 1], out unityColor))
        {
            Renderer.material.color = unityColor;
        }
        if (skinModel != null)
        {
            skinModel.SkinId = skinId;
        }

        GameController gc = GameController.Instance;
        gc.AllPlayerIdParticipantDict[id] = this;
        gc.AllPlayerNameParticipantDict[playerName] = this;
        if (this is PlayerMove)
        {
            gc.UserPlayerIdParticipantDict[id] = (PlayerMove)this;
            gc.UserPlayerNameParticipantDict[playerName] = (PlayerMove)this;
        }
        else if (this is AIController)
        {
            gc.AIPlayerIdParticipantDict[id] = (AIController)this;
            gc.AIPlayerNameParticipantDict[playerName] = (AIController)this;
        }
        if (isMine)
        {
            gc.GameLoadingProgressManager.IsPlayerInitFinished = true;
        }
    }

    [PunRPC]
    public void RPCInitGameData(int killedCount, int diedCount, int totalKeepCrownTime, int immortalLeftMs, bool dead)
    {
        KilledCount = killedCount;
        DiedCount = diedCount;
        TotalKeepCrownTime = totalKeepCrownTime;
        immortalUntil = immortalLeftMs < 0 ? 0 : Time.time + immortalLeftMs / 1000f;
        if (dead)
        {
            SetDead("BeKilled");
        }
    }

    [PunRPC]
    public void RPCPlayerStartPlay(Vector3 position, int startTime, int gameEndTime)
    {
        IsPlayerStartPlay = true;
        startPosition = position;
        GameController gc = GameController.Instance;
        if (isMine)
        {
            InitPlayerBeforeStartGame();
            if (skinModel != null)
            {
                skinModel.PlayStartAnimation();
            }
            gc.GameEndTime = gameEndTime;
            GameTopUIController.Instance.SetGameTimeUI(gameEndTime);
            gc.mEventRepotController.setGameLeftTime(gameEndTime - PhotonNetwork.ServerTimestamp);
            GameTopUIController.Instance.UpdateLevelUI();
            GameTopUIController.Instance.UpdateExperienceUI();
            GameTopUIController.Instance.UpdateKillUI();
            gc.GameLoadingProgressManager.StartGame();
        }
        else if (gc.IsInitFinished)
        {
            InitPlayerBeforeStartGame();
        }
    }

    [PunRPC]
    public void RPCJump()
    {
        // The local ball already rose on the press.
        if (isMine)
        {
            return;
        }
        remoteJumpHeld = true;
        StartRise();
        Fsm.SetState("JUMP");
    }

    [PunRPC]
    public void RPCEndJump()
    {
        remoteJumpHeld = false;
    }

    [PunRPC]
    public void RPCUpdatePickUpValue(int value)
    {
        pickUpCount = value;
        LastTimeSetPickUpValue = PhotonNetwork.ServerTimestamp;
        int oldLevel = Level;
        // The master's levelling, step for step.
        if (value == 0)
        {
            Level = 0;
        }
        while (PickUpToLevelUtility.CurrentLevelPickUpCount(value, Level) >= PickUpToLevelUtility.CurrentLevelUpNeedCount(Level))
        {
            Level++;
        }
        if (Level > 0 && PickUpToLevelUtility.CurrentLevelPickUpCount(value, Level) < 0)
        {
            Level--;
        }
        CurrentLevelPickUpCount = PickUpToLevelUtility.CurrentLevelPickUpCount(value, Level);
        CurrentLevelUpNeedCount = PickUpToLevelUtility.CurrentLevelUpNeedCount(Level);
        transform.localScale = PickUpToLevelUtility.GetScaleByLevel(Level);
        if (isMine)
        {
            Vector3 position = transform.localPosition;
            transform.localPosition = new Vector3(position.x, RestY, position.z);
            GameTopUIController.Instance.UpdateExperienceUI();
            if (Level != oldLevel)
            {
                GameTopUIController.Instance.UpdateLevelUI();
            }
        }
    }

    [PunRPC]
    public void RPCBeDamaged(byte killerId, byte direction)
    {
        canEatPickUpWithoutBeAttacked = false;
        Invoke("CanEatPickUpAgain", 0.6f);
        if (isMine)
        {
            knockDirection = direction;
            knockFrames = 50;
        }
        if (skinModel != null)
        {
            skinModel.PlayBeAttackedAnimation();
        }
    }

    protected void CanEatPickUpAgain()
    {
        canEatPickUpWithoutBeAttacked = true;
    }

    [PunRPC]
    public void RPCBeKilled(byte killerId, byte direction)
    {
        GameController gc = GameController.Instance;
        gc.AllPlayerIdParticipantDict.TryGetValue(killerId, out killer);
        DiedCount++;
        if (killer != null)
        {
            killer.KilledCount++;
            if (killer.isMine)
            {
                GameTopUIController.Instance.UpdateKillUI();
            }
            // The master hands the victim's tiles to the killer.
            gc.MapController.ChangeColorTile(this, killer);
        }
        Die("BeKilled");
    }

    [PunRPC]
    public void RPCFallDie(byte direction)
    {
        killer = this;
        // The master frees the faller's tiles.
        GameController.Instance.MapController.CleanColorTile(this);
        Die("FallDie");
    }

    void Die(string state)
    {
        SetDead(state);
        if (isMine)
        {
            GameController.Instance.OnKilledMe();
        }
    }

    void SetDead(string state)
    {
        Fsm.SetState(state);
        inAir = false;
        airHeight = 0;
        knockFrames = 0;
        mModel.transform.localPosition = modelRest;
        mModel.SetActive(false);
    }

    [PunRPC]
    public void RPCReborn(Vector3 position)
    {
        killer = null;
        mModel.SetActive(true);
        Fsm.SetState("IDLE");
        if (isMine)
        {
            // The master lifts the spawn point for a drop onto the tile.
            transform.localPosition = new Vector3(position.x, RestY, position.z);
            airHeight = Mathf.Max(position.y - RestY, 0f);
            airSpeed = 0;
            airFalling = true;
            inAir = airHeight > 0;
        }
    }

    [PunRPC]
    public void RPCWinCrown()
    {
        GameController.Instance.UpdateCrown(PlayerId);
        GameTopUIController.Instance.showCrownCast(PlayerName);
    }

    [PunRPC]
    public void RPCEndOwnCrown(int keepTime)
    {
        TotalKeepCrownTime += keepTime;
    }

    [PunRPC]
    public void RPCPlayKillAudio(int killedCountInThisRound)
    {
        if (isMine)
        {
            GameTopUIController.Instance.multipleKills(killedCountInThisRound);
        }
    }

    protected void OnDestroy()
    {
        GameController gc = GameController.Instance;
        ParticipantBase registered;
        if (gc == null || !gc.AllPlayerIdParticipantDict.TryGetValue(PlayerId, out registered) || registered != this)
        {
            return;
        }
        gc.AllPlayerIdParticipantDict.Remove(PlayerId);
        gc.AllPlayerNameParticipantDict.Remove(PlayerName);
        gc.UserPlayerIdParticipantDict.Remove(PlayerId);
        gc.UserPlayerNameParticipantDict.Remove(PlayerName);
        gc.AIPlayerIdParticipantDict.Remove(PlayerId);
        gc.AIPlayerNameParticipantDict.Remove(PlayerName);
        gc.MapController.SetPlayersTilesOwnerToNoOne(this);
    }
}
