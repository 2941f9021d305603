/*
 * Maps pick-up totals to levels and levels to sizes. Two lazily built tables hold the cost of each
 * level and the running total needed to reach it. The level helpers index into these tables, so a
 * level outside 0 to 999 (0 to 1000 for totals) throws. The other helpers turn a level or a
 * pick-up value into a scale.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JumpBall.MasterClientShare
{
    class PickUpToLevelUtility
    {
        private const float MIN_SCALE = 0.2f;
        private const float INTERVAL_Y = 0.16f;

        static List<int> _levelsUpNeedCount;
        static List<int> _levelsNeedTotalCount;

        /// <summary>
        /// Level i costs 2i+1 pick-ups (1, 3, 5 and so on), with 1000 entries built on first read.
        /// </summary>
        public static List<int> LevelsUpNeedCount {
            get {
                if (_levelsUpNeedCount == null) {
                    _levelsUpNeedCount = new List<int>();
                    for (int i = 0; i < 1000; i++) {
                        _levelsUpNeedCount.Add(1 + 2 * i);
                    }
                }
                return _levelsUpNeedCount;
            }
        }

        /// <summary>
        /// Prefix sums of the costs with a leading zero, so entry i equals i squared (0, 1, 4, 9
        /// and so on), 1001 entries in all.
        /// </summary>
        public static List<int> LevelsNeedTotalCount {
            get {
                if (_levelsNeedTotalCount == null) {
                    _levelsNeedTotalCount = new List<int>();
                    int total = 0;
                    for (int i = 0; i < LevelsUpNeedCount.Count; i++) {
                        _levelsNeedTotalCount.Add(total);
                        int count = LevelsUpNeedCount[i];
                        total += count;
                    }
                    _levelsNeedTotalCount.Add(total);
                }
                return _levelsNeedTotalCount;
            }
        }


        public static int CurrentLevelUpNeedCount(int Level) {
            return LevelsUpNeedCount[Level];
        }

        /// <summary>
        /// Pick-ups gained inside the current level; for example, value 12 at level 3 gives 12 − 9
        /// = 3.
        /// </summary>
        public static float CurrentLevelPickUpCount(int currentPickUpValue, int currentLevel) {
            return currentPickUpValue - LevelsNeedTotalCount[currentLevel];
        }

        public static Vector3 GetScaleByLevel(int currentLevel) {
            float first = 0.3f;
            float interval = 0.1f;
            float currentScaleValue = first + currentLevel * interval;
            return new Vector3(currentScaleValue, currentScaleValue, currentScaleValue);
        }


        /// <summary>
        /// Values up to 1 give 0.15, which the floor raises to 0.2; values 2 to 4 give 0.3; above 4
        /// the scale grows linearly and reaches 1.0 at 204.
        /// </summary>
        public static void GetPickUpScaleAndYWithValue(int value, out float scale, out float y) {
            scale = 0;
            float num = value;

            if (num <= 1) {
                scale = 0.15f;
            } else if (num > 1 && num <= 4) {
                scale = 0.3f;
            } else if (num > 4) {
                scale = 0.3f + 0.7f * (num - 4) / 200f;
            }
            scale = Mathf.Max(MIN_SCALE, scale);
            y = scale + INTERVAL_Y;
        }   
    }
}
