/*
 * Ranged jump-attack mode, available from level 3. It scores itself only when no other ball is
 * within 3 units but at least one lies within reach (level + 1, capped at 7). Think keeps a weak
 * reference to a target from GetRangedAttackTargetBall and moves to line up with it. Once
 * InAttactRange succeeds, it schedules a jump of 7 after a difficulty-dependent delay.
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
    public class ModeRangedAttack : ModeBase
    {
        private WeakReference _weakReferenceToTargetBall;

        /// <summary>
        /// Null when no reference exists or its target has been collected.
        /// </summary>
        private ClientParticipantBase _targetBall
        {
            get
            {
                if (_weakReferenceToTargetBall == null)
                {
                    return null;
                }
                return (ClientParticipantBase)_weakReferenceToTargetBall.Target;
            }
        }
        object delayAttackTimer;

        public float baseDesirability = 0.25f;

        public ModeRangedAttack(ClientAIController clientAIController)
            : base(clientAIController)
        {
            calcDesirablilityIntervalMs = 1000;
        }

        public override float GetDesirablility()
        {
            float AIDifficultRatio = 1f;
            // For any AIDifficultyLevel above 2, cheatPickUp of at least 1.01 forces a ratio of 1.
            // Otherwise the dead-info rate is used.
            if (Plugin.PluginHelper.AIDifficultyLevel > 2)
            {//PVP
                if (clientAIController.clientAIParticipant.cheatPickUp >= 1.01)
                {
                    AIDifficultRatio = 1f;
                }
                else
                {
                    AIDifficultRatio = Plugin.GlobalSensorManager.deadInfoSensor.difficultToDesirablilityRate;
                }
            }
            else
            {
                AIDifficultRatio = Plugin.GlobalSensorManager.deadInfoSensor.difficultToDesirablilityRate;
            }

            // 3级后才开启范围攻击
            if (clientAIController.clientAIParticipant.Level < 3)
            {
                return 0;
            }

            //附近有玩家 就取消这个动机
            if (clientAIController.AIUnitSensorManager.AIUnitBallSensor.GetNearbyOtherBallCount(3) > 0)
            {
                return 0;
            }

            // Example: level 4 gives radius 5. A ball at 4 units, with none within 3, scores 0.25
            // times the ratio.
            if (clientAIController.AIUnitSensorManager.AIUnitBallSensor.GetNearbyOtherBallCount(Mathf.Min(clientAIController.clientAIParticipant.Level + 1, 7)) > 0)
            {
                return baseDesirability * AIDifficultRatio;
            }

            return 0f;
        }

        public override void Start()
        {

        }

        public override void End()
        {
        }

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
            // 如果没有就重新获取
            if (_targetBall == null || !_targetBall.IsOnBoard)
            {
                // A null result still creates a reference whose target is null, so the next pass
                // looks again. The method returns here, so acting starts on a later pass.
                _weakReferenceToTargetBall = new WeakReference(clientAIController.AIUnitSensorManager.AIUnitBallSensor.GetRangedAttackTargetBall());
                return;
            }

            int needAttackDistance = 0;
            // The computed distance is not used, because delayAttack always jumps 7.
            if (clientAIController.AIUnitSensorManager.AIUnitBallSensor.InAttactRange(_targetBall.Position, out needAttackDistance))
            {
                // Only one timer is pending at a time; later in-range passes wait for it to fire.
                if (delayAttackTimer == null)
                {
                    delayAttackTimer = Plugin.CreateOneTimeTimer(delayAttack, getDifficultDodgeFreezeTime());
                }
            }
            else
            {
                // While an attack is pending, the AI does not move.
                if (delayAttackTimer != null)
                {
                    return;
                }
                clientAIController.MoveTarget = GetMoveTarget(_targetBall.Position);
            }
        }

        private void delayAttack()
        {
            clientAIController.JumpAttackDistance(7);
            // Clearing the handle lets a later in-range pass schedule another attack.
            delayAttackTimer = null;
        }


        /// <summary>
        /// Same calculation as in ModeMeleeAttack. It targets a point one reach short of the target
        /// along the dominant axis and aligned on the other axis.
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
