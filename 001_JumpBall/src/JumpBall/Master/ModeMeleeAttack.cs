/*
 * Close-range attack mode. GetDesirablility scores it from other balls within 4 units, favouring
 * higher-level ones, scales the score by a difficulty ratio, and stores the best as targetBall.
 * Think, throttled by a random 20 to 99 ms interval, walks toward the target until InAttactRange
 * reports it lined up. It then schedules a jump of the reported distance after a
 * difficulty-dependent delay. End cancels a pending attack.
 */
using System;
using JumpBall.Master.AI;
using UnityEngine;
using Random = System.Random;

namespace JumpBall.Master
{
    /// <summary>
    /// 求与最近玩家的距离
    /// </summary>
    public class ModeMeleeAttack : ModeBase
    {
        private int _lastThinkTime = ClientPhotonNetwork.ServerTimestamp;

        private ClientParticipantBase targetBall;
        // 待攻击的距离
        private int mAttackDistance;

        /// <summary>
        /// Handle of the pending attack timer. Null means no attack is scheduled.
        /// </summary>
        object delayAttackTimer;

        public float baseDesirability = 0.13f;

        public ModeMeleeAttack(ClientAIController clientAIController)
            : base(clientAIController)
        {
            // Combined with ModeManager's check, the mode is rescored at most once per second
            // while it stays unchanged.
            calcDesirablilityIntervalMs = 1000;
        }

        public override float GetDesirablility()
        {
            float AIDifficultRatio = 1f;

            // With AIDifficultyLevel 3, the ratio is 1 when cheatPickUp is at least 1.01,
            // otherwise the dead-info rate. With levels above 3 it stays 1. With 2 or below it is
            // always the rate.
            if (Plugin.PluginHelper.AIDifficultyLevel > 2)
            {//PVP
                if (Plugin.PluginHelper.AIDifficultyLevel == 3)
                {
                    if (clientAIController.clientAIParticipant.cheatPickUp >= 1.01)
                    {
                        AIDifficultRatio = 1f;
                    }
                    else
                    {
                        AIDifficultRatio = Plugin.GlobalSensorManager.deadInfoSensor.difficultToDesirablilityRate;
                    }
                }
            }
            else
            {
                AIDifficultRatio = Plugin.GlobalSensorManager.deadInfoSensor.difficultToDesirablilityRate;
            }

            var balls = clientAIController.AIUnitSensorManager.AIUnitBallSensor.GetNearbyOtherBall(4);
            if (balls.Count == 0)
            {
                return 0;
            }

            float maxDesirability = float.MinValue;
            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i];
                // Example: target level 5 and own level 1 give 5 / 2 * 0.1 = 0.25. With the 0.13
                // base and a ratio of 1 that gives 0.38, which beats ranged attack's 0.25.
                float d = ((float)ball.Level / (clientAIController.clientAIParticipant.Level + 1)) * 0.1f;

                if (d > maxDesirability)
                {
                    // Scoring also picks the target that Think attacks.
                    targetBall = ball;
                    maxDesirability = d;
                }

            }


            return (maxDesirability + baseDesirability) * AIDifficultRatio;
        }

        public override void Start()
        {

        }

        /// <summary>
        /// Stopping the timer keeps a scheduled jump from firing after the mode has been left.
        /// </summary>
        public override void End()
        {
            if (delayAttackTimer != null)
            {
                Plugin.StopTimer(delayAttackTimer);
                delayAttackTimer = null;
            }
        }

        /// <summary>
        /// Delay before the attack fires, larger on easier difficulties. It is 0 when cheatPickUp
        /// is at least 1.01 or the difficulty is not listed.
        /// </summary>
        float getDifficultDodgeFreezeTime()
        {
            if (clientAIController.clientAIParticipant.cheatPickUp >= 1.01)
            {
                return 0f;
            }
            switch (Plugin.GlobalSensorManager.deadInfoSensor.difficult)
            {
                case GlobalUserDeadInfoSensor.AIDifficult.NEWBIE:
                    return 1f;

                case GlobalUserDeadInfoSensor.AIDifficult.EASY:
                    return 0.4f;

                case GlobalUserDeadInfoSensor.AIDifficult.NORMAL:
                    return 0.2f;

                case GlobalUserDeadInfoSensor.AIDifficult.HARD:
                    return 0.1f;

                case GlobalUserDeadInfoSensor.AIDifficult.INSAME:
                    return 0f;

                default:
                    return 0f;
            }
        }

        public override void Think()
        {
            if (ClientPhotonNetwork.ServerTimestamp - _lastThinkTime > Plugin.Random.Next(20, 100))
            {
                if (targetBall == null)
                {
                    // Uses the same 4-unit radius and level ratio as scoring. If still null, the
                    // next pass tries again.
                    targetBall = clientAIController.AIUnitSensorManager.AIUnitBallSensor.GetMeleeAttackTargetBall(4);
                }
                else
                {
                    int needAttackDistance = 0;
                    if (clientAIController.AIUnitSensorManager.AIUnitBallSensor.InAttactRange(targetBall.Position, out needAttackDistance))
                    {
                        // Stored now and used by delayAttack when the timer fires.
                        mAttackDistance = needAttackDistance;
                        // An in-range pass starts a timer only when none is pending,
                        // so at most one attack is queued.
                        if (delayAttackTimer == null)
                        {
                            delayAttackTimer = Plugin.CreateOneTimeTimer(delayAttack, getDifficultDodgeFreezeTime());
                        }
                    }
                    else
                    {
                        // While an attack is pending, the move target is left unchanged.
                        if (delayAttackTimer != null)
                        {
                            return;
                        }
                        clientAIController.MoveTarget = GetMoveTarget(targetBall.Position);
                        return;
                    }
                }
            }
        }
        private void delayAttack()
        {
            // Clearing the handle afterwards lets the next in-range pass schedule another attack.
            clientAIController.JumpAttackDistance(mAttackDistance);
            delayAttackTimer = null;
        }

        /// <summary>
        /// Moves along the dominant axis to a point one reach (level + 1, capped at 7) short of the
        /// target, lining up on the other axis. Example: own ball at (0,0), level 2 gives reach 3.
        /// A target at (10,2) gives (7,2). Within reach, the AI only lines up sideways.
        /// </summary>
        Vector2 GetMoveTarget(Vector3 targetBallPosition)
        {
            float x, z;

            float x_distance = targetBallPosition.x - clientAIController.clientAIParticipant.Position.x;
            float z_distance = targetBallPosition.z - clientAIController.clientAIParticipant.Position.z;

            if (Mathf.Abs(x_distance) > Mathf.Abs(z_distance))
            {
                z = targetBallPosition.z;
                if (Mathf.Abs(x_distance) > Mathf.Min(clientAIController.clientAIParticipant.Level + 1, 7))
                {
                    if (x_distance > 0)
                    {
                        x = clientAIController.clientAIParticipant.Position.x + x_distance - Mathf.Min(clientAIController.clientAIParticipant.Level + 1, 7);
                    }
                    else
                    {
                        x = clientAIController.clientAIParticipant.Position.x + x_distance + Mathf.Min(clientAIController.clientAIParticipant.Level + 1, 7);
                    }
                }
                else
                {
                    x = clientAIController.clientAIParticipant.Position.x;
                }
            }
            else
            {
                x = targetBallPosition.x;
                if (Mathf.Abs(z_distance) > Mathf.Min(clientAIController.clientAIParticipant.Level + 1, 7))
                {
                    if (z_distance > 0)
                    {
                        z = clientAIController.clientAIParticipant.Position.z + z_distance - Mathf.Min(clientAIController.clientAIParticipant.Level + 1, 7);
                    }
                    else
                    {
                        z = clientAIController.clientAIParticipant.Position.z + z_distance + Mathf.Min(clientAIController.clientAIParticipant.Level + 1, 7);
                    }
                }
                else
                {
                    z = clientAIController.clientAIParticipant.Position.z;
                }
            }

            return new Vector2(x, z);
        }

        public override string ToString()
        {
            return "ModeFarmFilpTile";
        }
    }
}
