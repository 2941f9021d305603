/*
 * Holds game tuning values as static fields that any code can read, and mirrors some of them into
 * UI InputFields for a debug panel. Start writes the current static values into the fields and
 * then publishes the component as Instance; ConfigContent goes the other way, parsing each field's
 * text back into its static. The values live in statics, so every reader shares them and they do
 * not depend on this component staying alive.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugConfigController : MonoBehaviour {

    /// <summary>
    /// isFB, AIDifficultyLevel and the other statics without a matching InputField below are never
    /// shown or changed by this panel.
    /// </summary>
    public static bool isFB = false;

    public static int AIDifficultyLevel = 1;

    public static float basicSpeed = 2; //二阶段默认速度
    public static float areabuffWhite = 1.0f;//场地超级弹跳buff
    public static float areabuffSelf = 1.5f;//场地自己增益buff
    public static float areabuffOther = 0.5f;//场地其他增益buff
    public static float minSpeed = 0.3f;//移动速度下限
    public static float jumpBasicHight = 8.0f;//默认弹跳高度
    public static int jumpMaxHightLevel = 15;//弹跳高度最大升级等级
    /// <summary>
    /// No initializer, so this starts at 0 and the panel first shows "0".
    /// </summary>
    public static float jumpLevelCoefficient;

    /// <summary>
    /// speedLevelDown, downSpeedCoefficient and areaAttackDelay also start at 0.
    /// </summary>
    public static float speedLevelDown;//速度降级系数
    public static float downSpeedCoefficient;
    public static float areaAttackDelay;//区域攻击延迟
    public static float downBasicSpeed = -8.0f;//弹跳落下速度

    public static float basicStiffeTime = 0.75f;//默认击飞硬直时间
    public static int maxStiffeTimeLevel = 15;//击飞硬直时间最大升级等级
    public static float stiffeTimeLevelCoefficient = 0.10f;//击飞硬直时间升级系数

    public static int levelCoefficientA = 2;//普通整体分数计算起始等级系数
    public static int levelCoefficientB = 1;//巨中心球整体分数计算等级系数

    public static float pickUpDie = 1.0f;//捡到自己死亡惩罚系数
    public static float pickUpBeAttacked = 1.0f;//捡到被攻击死亡惩罚系数

    public static float basicScale = 0.3f;//默认操控球体积比率
    public static float scaleLevelCoefficient = 0.1f;//等级提升比值

    public static float maxScale = 2.0f;//体积比率上限
    public static int maxAttackLevel = 6;//攻击等级上限
    public static float bombPickUpCount = 4;//炸弹捡到个数阈值

    public static int mapSizeX = 40;
    public static int mapSizeZ = 15;

    public static int time = 360;//时长
    public static int fastBgmTime = 60;//切换到急促BGM时长

    /// <summary>
    /// Assigned in the scene. Each field read by InitDebugViewContent or ConfigContent must be set,
    /// or that method throws NullReferenceException.
    /// </summary>
    public InputField mapSizeXObj = null;
    public InputField mapSizeZObj = null;
    public InputField timeObj = null;

    public InputField basicSpeedObj = null;
    public InputField areabuffWhiteObj = null;
    public InputField areabuffSelfObj = null;
    public InputField areabuffOtherObj = null;
    public InputField jumpBasicHightObj = null;
    public InputField jumpLevelCoefficientObj = null;
    public InputField downBasicSpeedObj = null;
    public InputField basicStiffeTimeObj = null;
    public InputField stiffeTimeLevelCoefficientObj = null;
    public InputField pickUpDieObj = null;
    public InputField pickUpBeAttackedObj = null;
    public InputField basicScaleObj = null;
    public InputField scaleLevelCoefficientObj = null;
    public InputField levelCoefficientBObj = null;
    public InputField levelCoefficientAObj = null;

    public static string roomNameInput = string.Empty;//房间输入名

    public InputField roomNameInputAObj = null;


    /// <summary>
    /// Set only after the panel is filled, so it stays null until Start has run and remains null if
    /// filling throws.
    /// </summary>
    public static DebugConfigController Instance = null;

    // Use this for initialization
    void Start() {

        InitDebugViewContent();
        Instance = this;
    }

    // Update is called once per frame
    void Update() {

    }

    /// <summary>
    /// Floats are formatted with the current culture, and ConfigContent's float.Parse reads with
    /// the same culture, so the text round-trips on one device.
    /// </summary>
    private void InitDebugViewContent() {
        mapSizeXObj.text = mapSizeX.ToString();
        mapSizeZObj.text = mapSizeZ.ToString();

        basicSpeedObj.text = basicSpeed.ToString();
        areabuffWhiteObj.text = areabuffWhite.ToString();
        areabuffSelfObj.text = areabuffSelf.ToString();
        areabuffOtherObj.text = areabuffOther.ToString();
        jumpBasicHightObj.text = jumpBasicHight.ToString();
        jumpLevelCoefficientObj.text = jumpLevelCoefficient.ToString();
        downBasicSpeedObj.text = downBasicSpeed.ToString();
        basicStiffeTimeObj.text = basicStiffeTime.ToString();
        stiffeTimeLevelCoefficientObj.text = stiffeTimeLevelCoefficient.ToString();
        pickUpDieObj.text = pickUpDie.ToString();
        pickUpBeAttackedObj.text = pickUpBeAttacked.ToString();
        basicScaleObj.text = basicScale.ToString();
        scaleLevelCoefficientObj.text = scaleLevelCoefficient.ToString();
        levelCoefficientBObj.text = levelCoefficientB.ToString();
        levelCoefficientAObj.text = levelCoefficientA.ToString();

        roomNameInputAObj.text = roomNameInput;
    }

    /// <summary>
    /// Parses in the listed order. Text that is not a valid number, empty text included, makes
    /// Parse throw FormatException. Fields earlier in the list are then already updated and later
    /// ones keep their old values. The int fields reject decimals, so "2.5" typed for mapSizeX
    /// fails.
    /// </summary>
    public void ConfigContent() {
        mapSizeX = int.Parse(mapSizeXObj.text);
        mapSizeZ = int.Parse(mapSizeZObj.text);

        basicSpeed = float.Parse(basicSpeedObj.text);
        areabuffWhite = float.Parse(areabuffWhiteObj.text);
        areabuffSelf = float.Parse(areabuffSelfObj.text);
        areabuffOther = float.Parse(areabuffOtherObj.text);
        jumpBasicHight = float.Parse(jumpBasicHightObj.text);
        jumpLevelCoefficient = float.Parse(jumpLevelCoefficientObj.text);
        downBasicSpeed = float.Parse(downBasicSpeedObj.text);
        basicStiffeTime = float.Parse(basicStiffeTimeObj.text);
        stiffeTimeLevelCoefficient = float.Parse(stiffeTimeLevelCoefficientObj.text);
        pickUpDie = float.Parse(pickUpDieObj.text);
        pickUpBeAttacked = float.Parse(pickUpBeAttackedObj.text);
        basicScale = float.Parse(basicScaleObj.text);
        scaleLevelCoefficient = float.Parse(scaleLevelCoefficientObj.text);
        levelCoefficientB = int.Parse(levelCoefficientBObj.text);
        levelCoefficientA = int.Parse(levelCoefficientAObj.text);

        // Copied exactly as typed, so it may be empty.
        roomNameInput = roomNameInputAObj.text;
    }
}
