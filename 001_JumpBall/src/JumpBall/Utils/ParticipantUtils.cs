/*
 * Jump timing helpers. They map how long jump was held to a stiffen duration and a step length,
 * compute the ball's height and speed at release, and solve for the time to fall to a target
 * height. The file also has position comparisons with a 0.1 tolerance.
 */
using JumpBall.Master;
using Photon;
using UnityEngine;

namespace JumpBall.Utils
{
    public static class ParticipantUtils
    {
        public static float CalcStiffeDuration(float pressJumpDuring)
        {
            // Hold durations are bucketed at 0.08, 0.26, 0.42, 0.58, 0.74 and 0.87; e.g. 0.3 falls
            // in [0.26, 0.42) and returns 0.4, anything from 0.87 up returns 1, and negative input
            // returns 0.15.
            if (pressJumpDuring < 0.08f) { return 0.15f; }
            else if (0.08f <= pressJumpDuring && pressJumpDuring < 0.26f) { return 0.25f; }
            else if (0.26f <= pressJumpDuring && pressJumpDuring < 0.42f) { return 0.4f; }
            else if (0.42f <= pressJumpDuring && pressJumpDuring < 0.58f) { return 0.55f; }
            else if (0.58f <= pressJumpDuring && pressJumpDuring < 0.74f) { return 0.7f; }
            else if (0.74f <= pressJumpDuring && pressJumpDuring < 0.87f) { return 0.85f; }
            else { return 1f; }
        }

        public static int CalcLenWithFallSpeed(float pressJumpDuring, int realLevel)
        {
            int formula = 1;
            // Uses the same buckets, but each bucket's value is capped at 1 + realLevel; e.g. a
            // 0.5 hold gives 4 at level 5 but 2 at level 1.
            if (pressJumpDuring < 0.08f) { formula = 1; }
            else if (0.08f <= pressJumpDuring && pressJumpDuring < 0.26f) { formula = Mathf.Min(2, 1 + realLevel); }
            else if (0.26f <= pressJumpDuring && pressJumpDuring < 0.42f) { formula = Mathf.Min(3, 1 + realLevel); }
            else if (0.42f <= pressJumpDuring && pressJumpDuring < 0.58f) { formula = Mathf.Min(4, 1 + realLevel); }
            else if (0.58f <= pressJumpDuring && pressJumpDuring < 0.74f) { formula = Mathf.Min(5, 1 + realLevel); }
            else if (0.74f <= pressJumpDuring && pressJumpDuring < 0.87f) { formula = Mathf.Min(6, 1 + realLevel); }
            else { formula = Mathf.Min(7, 1 + realLevel); }

            return formula;
        }

        public static void CalcHeightAndVelocityWhileRelease(int level, float timeDuration, float initialY, out float heightWhileRelease, out float velocityWhileRelease)
        {
            // Constant-acceleration motion with start speed 8 and gravity -9, and level does not
            // change the speed. E.g. a 0.5 hold from y 0 gives velocity 3.5 and height (8 + 3.5) /
            // 2 * 0.5 = 2.875.
            float initialVelocity = 8 + (level * 0);
            float gravity = -9;

            velocityWhileRelease = initialVelocity + (timeDuration * gravity);
            heightWhileRelease = initialY + (((initialVelocity + velocityWhileRelease) / 2) * timeDuration);
        }

        public static float CalcDownTime(int level, float heightWhileRelease, float velocityWhileRelease, float finalizeY)
        {
            // After release the ball slows at 20 per unit time until its speed reaches zero, which
            // takes v/20 and lifts it a further v²/40. The fall from that peak is then solved as a
            // quadratic.
            float DOWN_G = -20;
            //1.用于计算计时器松开时，计时器还需要上升多长时间
            float TimerLeftTime = velocityWhileRelease / -DOWN_G;
            //2.用于计算计时器从松开后再上升到计时器松开时，球的高度
            float upHeightWhileOrbLeftTimerTime = ((velocityWhileRelease / 2) * TimerLeftTime) + heightWhileRelease;
            //3.使用一元二次方程式，计算球会掉落的时间
            //3.1 整理出：ax^2+bx+c=0的参数形式 
            float a = DOWN_G / 2;
            // The fall starts with a downward speed of 8 + level rather than from rest, and it
            // accelerates at 20.
            float b = -8 - level;
            // With a negative a, this root is the positive fall time when the peak is at or above
            // finalizeY; a target above the peak gives a negative time or NaN.
            float c = -finalizeY + upHeightWhileOrbLeftTimerTime;
            //3.2 解x
            float downTimer = (-b - Mathf.Sqrt(b * b - 4 * a * c)) / 2 / a;
            //4.求出总共所需要时间
            float needTime = TimerLeftTime + downTimer;

            // Example: level 0, release height 2.875, speed 3.5, target 0 gives a rise of 0.175 to
            // a peak of about 3.181, then a fall of about 0.291, for about 0.466 in total.
            return needTime;
        }

        //通常坐标间隔：1
        public static bool isVector3IsSameAtPlat(Vector3 v1, Vector3 v2)
        {
            // Ignores y, so two points at different heights above the same grid cell count as
            // equal.
            if (Mathf.Abs(v1.x - v2.x) < 0.1 && Mathf.Abs(v1.z - v2.z) < 0.1)
            {
                return true;
            }
            return false;
        }

        public static bool isVector3Vector2IsSameAtPlat(Vector3 v1, Vector2 v2)
        {
            // The Vector2's y component is compared against the Vector3's z.
            if (Mathf.Abs(v1.x - v2.x) < 0.1 && Mathf.Abs(v1.z - v2.y) < 0.1)
            {
                return true;
            }
            return false;
        }

        public static bool isVector2IsSame(Vector2 v1, Vector2 v2)
        {
            // Both axes must differ by strictly less than 0.1.
            if (Mathf.Abs(v1.x - v2.x) < 0.1 && Mathf.Abs(v1.y - v2.y) < 0.1)
            {
                return true;
            }
            return false;
        }
    }
}
