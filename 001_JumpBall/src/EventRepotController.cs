/*
 * Keeps per-match counters and flags and a per-second game clock, and runs registered callbacks at
 * fixed intervals. setGameLeftTime starts a once-per-second tick that counts down the remaining
 * seconds. Each tick fires every injected callback whose interval divides the elapsed time, and
 * passes it a 0 to 12 phase from getTimeInterval. getReportDicBase builds the common U/P/G fields
 * for reports. The user id behind "U" is static and resolved lazily, so the game-independent part
 * works before Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using JumpBall.MasterClientShare;
using SocialPlugin.Facebook;

public class EventRepotController : MonoBehaviour {
    public static EventRepotController Instance = null;

    /// <summary>
    /// Seconds left. It keeps decrementing below 0 after the match ends.
    /// </summary>
    private int mTime = 0;
    private int mPlayGameTime;
    private static string mUid;
    private bool mReportedMapShake = false;
    private bool mCrownIsMine = false;
    private bool mCrownInVision = false;
    private int mMineEatPickupInterval = 0;
    private int mMineProducePickupInterval = 0;
    private int mMineJumpInterval = 0;
    private int mMineMove2OtherInterval = 0;
    private int mMineAttackRangeInterval = 0;

    /// <summary>
    /// Keyed by string. The getters return these same instances, so callers mutate them directly.
    /// </summary>
    private Dictionary<String, int> mMineGetKilledDicInterval = new Dictionary<string, int>();
    private Dictionary<String, int> mMineGetAttackedDicInterval = new Dictionary<string, int>();
    private Dictionary<String, int> mMineAttackOtherDicInterval = new Dictionary<string, int>();
    private Dictionary<String, int> mMineKillOtherDicInterval = new Dictionary<string, int>();

    /// <summary>
    /// Static, so callbacks stay registered across instances and matches until removed elsewhere.
    /// </summary>
    public static Dictionary<Action<int>, int> mDrugsDic = new Dictionary<Action<int>, int>();

    public EventRepotController() { }

    public bool ReportedMapShake {
        get { return mReportedMapShake; }
        set { mReportedMapShake = value; }
    }

    public bool CrownIsMine {
        get {
            return mCrownIsMine;
        }

        set {
            mCrownIsMine = value;
        }
    }

    public bool CrownInVision {
        get {
            return mCrownInVision;
        }

        set {
            mCrownInVision = value;
        }
    }

    public int MineEatPickupInterval {
        get {
            return mMineEatPickupInterval;
        }

        set {
            mMineEatPickupInterval = value;
        }
    }

    public int MineProducePickupInterval {
        get {
            return mMineProducePickupInterval;
        }

        set {
            mMineProducePickupInterval = value;
        }
    }

    public int MineJumpInterval {
        get {
            return mMineJumpInterval;
        }

        set {
            mMineJumpInterval = value;
        }
    }

    public int MineMove2OtherInterval {
        get {
            return mMineMove2OtherInterval;
        }

        set {
            mMineMove2OtherInterval = value;
        }
    }

    public Dictionary<string, int> MineGetKilledDicInterval {
        get {
            return mMineGetKilledDicInterval;
        }
    }

    public Dictionary<string, int> MineGetAttackedDicInterval {
        get {
            return mMineGetAttackedDicInterval;
        }
    }

    public Dictionary<string, int> MineAttackOtherDicInterval {
        get {
            return mMineAttackOtherDicInterval;
        }
    }

    public Dictionary<string, int> MineKillOtherDicInterval {
        get {
            return mMineKillOtherDicInterval;
        }
    }

    public int MineAttackRangeInterval {
        get {
            return mMineAttackRangeInterval;
        }

        set {
            mMineAttackRangeInterval = value;
        }
    }

    void Start() {
        genUId();
        Instance = this;
    }

    /// <summary>
    /// Elapsed time is measured against ParametersManager.GameDurationTime, not the value passed to
    /// setGameLeftTime. An interval of 0 throws DivideByZeroException on the modulo.
    /// </summary>
    private void UpdateTime() {
        if (--mTime < 0) {
            return;
        }
        mPlayGameTime++;
        foreach (var item in mDrugsDic) {
            if (item.Key != null) {
                // With duration 360 and interval 30, a callback fires at elapsed 30, 60, 90 and so
                // on.
                if ((ParametersManager.GameDurationTime - mTime) % item.Value == 0) {
                    item.Key(this.getTimeInterval());
                }
            }

        }
    }

    /// <summary>
    /// Phase = ceil(elapsed × 12 / duration). With duration 360, elapsed 60 gives 2, elapsed 61
    /// gives 2.03, rounded up to 3, and elapsed 0 gives 0.
    /// </summary>
    private int getTimeInterval() {
        return (int)Mathf.Ceil(((ParametersManager.GameDurationTime - mTime) * 12f / ParametersManager.GameDurationTime));
    }

    /// <summary>
    /// Takes milliseconds and truncates to whole seconds, so 1500 becomes 1. Each call adds another
    /// repeating invoke, and the first tick comes after one second.
    /// </summary>
    public void setGameLeftTime(int time) {
        mPlayGameTime = 0;
        mTime = time / 1000;
        InvokeRepeating("UpdateTime", 1f, 1f);
    }

    public int getGameRunTime() {
        return mPlayGameTime;
    }

    /// <summary>
    /// Registering the same delegate again replaces its interval.
    /// </summary>
    public void inject(Action<int> action, int notityTime) {
        mDrugsDic[action] = notityTime;
    }

    /// <summary>
    /// Needs GameController.Instance; a missing GameId is sent as the string "null".
    /// </summary>
    public Dictionary<string, object> getReportDicBase() {
        Dictionary<string, object> _logDic = getUnRelateGameReportDicBase();
        _logDic["P"] = getTimeInterval();//Play
        if (GameController.Instance.GameId != null) {
            _logDic["G"] = GameController.Instance.GameId;//Game
        } else {
            _logDic["G"] = "null";
        }
        return _logDic;
    }

    public static Dictionary<string, object> getUnRelateGameReportDicBase() {
        if (String.IsNullOrEmpty(mUid)) {
            genUId();
        }
        return new Dictionary<string, object> { { "U", mUid } };//User
    }

    /// <summary>
    /// Tries the Facebook local id, then the stored local id, and only then creates a new GUID and
    /// saves it so later runs reuse it.
    /// </summary>
    public static void genUId() {
        mUid = FBHelper.getInstance().getLocalUID();
        if (String.IsNullOrEmpty(mUid)) {
            mUid = UserManager.getLocalUID();
            if (String.IsNullOrEmpty(mUid)) {
                mUid = Guid.NewGuid().ToString();
                UserManager.saveLocalUID(mUid);
            }
        }
    }
}
