/*
 * Gathers tuning numbers and string codes shared by the game logic: speeds, jump physics, tile
 * geometry, room and AI limits, match timing, endless map size, skill codes and skin ids. The
 * const members are fixed at compile time wherever they are used. The static fields can be
 * reassigned at run time and are read each time they are referenced.
 */
using UnityEngine;

namespace JumpBall.MasterClientShare
{
    public static class ParametersManager
    {
        public const float basicSpeed = 2;

        public const float areabuffWhite = 1;
        public const float areabuffSelf = 1.5f;
        public const float areabuffOther = 0.5f;

        public const int AIDensity = 60;
        public const int minAICount = 2;
        public const int maxPlayerInRoom = 15;

        public static float TILE_INTERNAL = 0.5f;
        public static float TILE_WIDTH = 1;
        public static float HALF_TILE_HEIGHT = 0.0930000486f;
        public static int maxAttackLevel = 6;//逻辑最大level,避免视觉大小变化太大过于臃肿

        public static float freezeMilliSeconds = 6700;

        public static int GameDurationTime = 180;//理论上应该是180

        /// <summary>
        /// These equal sharedParams.ifn_mode_mapsize (40 by 15) but are a separate copy, so
        /// changing one leaves the other as it is.
        /// </summary>
        public static int EndlessMapSizeX = 40;
        public static int EndlessMapSizeY = 15;

        public static int OfflineAddCoinCount = 6;

        public const float downBasicSpeed = -8;
        public const float gravity = -20;
        public const float jumpBasicHight = 8f;
        public const float jumpLevelCoefficient = 0f;
        //基础高度[Level 0 时半径为0.3 玩家的初始半径(起跳半径）]
        public const float initialTileHeight = .1f;
        //上升时的力
        public const float forceInJump = 11f;
        public const float downToFallHeight = 0.11f;

        public static readonly string ServerVersion = "1.0";
    }

    /// <summary>
    /// Skill identifiers are kept as strings, so comparisons must use these exact texts; the codes
    /// from 101 up form a range apart from the single-digit ones.
    /// </summary>
    public class SkillFunctionConst
    {
        // 无
        public const string NoSkill = "0";

        public const string GainExtraBeanBouns = "1";

        public const string GainSpeedboostOnEnemysTile = "2";

        public const string RespawnWithLevel = "3";

        public const string RespawnAtDeathLocation = "4";

        public const string IncreaseAttack = "5";

        public const string IncreaseDeffence = "6";

        // 归属于自己城区增加移动速度
        public const string GainSpeedboostOnSelfTile = "101";

        public const string GainExtraBeanBounsOnSelfTile = "102";

        // 在任何城区速度增加。
        public const string GainSpeedboostOnAllTile = "104";
    }

    /// <summary>
    /// Skin ids are static readonly strings rather than const, so callers read them at run time.
    /// </summary>
    public class SkinConst
    {
        public static readonly string Default = "0";
        public static readonly string Line = "1";
        public static readonly string Star = "2";
    }

    public class TileSkinConst
    {
        public static readonly string Default = "0";
    }
}
