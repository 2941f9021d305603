/*
 * Answers spatial questions about other balls for one AI participant: which participants are on
 * the board, how many and which lie within a radius, which nearby one to hit up close, which one
 * to chase for a ranged jump, and whether a target is lined up within jump reach. GetAllAliveBalls
 * refills one shared list that every other query walks. A caller keeping that list will see it
 * rewritten on the next call. The radius queries use full 3D distance, while the targeting and
 * range checks compare the x and z offsets separately.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JumpBall.Master.AI
{
    public class AIUnitBallSensor : AIUnitSensorBase
    {
        /// <summary>
        /// Shared buffer returned directly by GetAllAliveBalls. Its contents are valid only until
        /// the next call on this sensor.
        /// </summary>
        private List<ClientParticipantBase> _allAliveBalls =
            new List<ClientParticipantBase>(16);

        public AIUnitBallSensor(ServerPlugin plugin, ClientAIController clientAIController)
            : base(plugin, -1, clientAIController)
        {

        }

        public List<ClientParticipantBase> GetAllAliveBalls()
        {
            _allAliveBalls.Clear();
            // Visits every participant in the dictionary and keeps only those on the board,
            // including the AI's own ball.
            var participants = Plugin.ClientGameController.PlayerIdParticipantDict.GetEnumerator();
            while (participants.MoveNext())
            {
                var ball = participants.Current.Value;
                if (!ball.IsOnBoard)
                {
                    continue;
                }
                _allAliveBalls.Add(ball);
            }
            return _allAliveBalls;
        }


        public int GetNearbyOtherBallCount(int radius)
        {
            int count = 0;
            var balls = GetAllAliveBalls();
            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i];
                // The AI's own ball is excluded by reference.
                if (ball == this.ClientAIParticipant)
                {
                    continue;
                }
                if (!ball.IsOnBoard)
                {
                    continue;
                }

                // The radius is inclusive and the distance includes the y offset.
                if (Vector3.Distance(this.ClientAIParticipant.Position, ball.Position) <= radius)
                {
                    count++;
                }
            }

            return count;
        }

        public List<ClientParticipantBase> GetNearbyOtherBall(int radius)
        {
            // A new list is built on each call, so the result stays valid after later sensor
            // queries, unlike GetAllAliveBalls.
            List<ClientParticipantBase> otherballs = new List<ClientParticipantBase>();
            var balls = GetAllAliveBalls();
            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i];
                if (ball == this.ClientAIParticipant)
                {
                    continue;
                }
                if (!ball.IsOnBoard)
                {
                    continue;
                }

                if (Vector3.Distance(this.ClientAIParticipant.Position, ball.Position) <= radius)
                {
                    otherballs.Add(ball);
                }
            }

            return otherballs;
        }


        public ClientParticipantBase GetMeleeAttackTargetBall(int radius)
        {
            ClientParticipantBase tagetBall = null;
            var balls = GetNearbyOtherBall(radius);

            float maxDesirability = float.MinValue;
            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i];
                // The score is the target's level divided by the AI's level plus one, so
                // higher-level targets win. Example: target level 4 and own level 1 give 4 / 2 *
                // 0.05 = 0.1. Ties keep the earlier ball. The method returns null when nothing is
                // within the radius.
                float d = ((float)ball.Level / (this.ClientAIParticipant.Level + 1)) * 0.05f;

                if (d > maxDesirability)
                {
                    tagetBall = ball;
                    maxDesirability = d;
                }
            }

            return tagetBall;
        }


        /// <summary>
        /// 获取优先追击的目标
        ///  if abs(targetBall.x - AIbBall.x) + max(abs(targetBall.z - AIbBall.z) - Max(AIbBall.extensionRadius, 7), 0) is smaller, then it will be chosen first.
        ///  Else abs(targetBall.z - AIbBall.z) + max(abs(targetBall.x - AIbBall.x) - Max(AIbBall.extensionRadius, 7), 0) is smaller, then it will be chosen first,
        /// </summary>
        public ClientParticipantBase GetRangedAttackTargetBall()
        {
            ClientParticipantBase tagetBall = null;
            var d = float.MaxValue;
            List<ClientParticipantBase> balls = GetAllAliveBalls();

            for (int i = 0; i < balls.Count; i++)
            {
                var ball = balls[i];
                if (ball == this.ClientAIParticipant)
                {
                    continue;
                }
                if (!ball.IsOnBoard)
                {
                    continue;
                }

                // d1 is the smaller axis offset, meaning how far the target is off a straight x or
                // z line. d2 is the larger offset, meaning the distance along that line.
                var d1 = Mathf.Min(Mathf.Abs(ball.Position.x - this.ClientAIParticipant.Position.x),
                    Mathf.Abs(ball.Position.z - this.ClientAIParticipant.Position.z));

                var d2 = Mathf.Max(Mathf.Abs(ball.Position.x - this.ClientAIParticipant.Position.x),
                    Mathf.Abs(ball.Position.z - this.ClientAIParticipant.Position.z));

                // Only the part of d2 beyond Max(level + 1, 7) is added to d1. Example: level 2,
                // dx = 10, dz = 1 gives d1 = 1, d2 = 10, and distance = 1 + (10 - 7) = 4.
                var distance2 = d2 - Mathf.Max(this.ClientAIParticipant.Level + 1, 7);

                var distance = d1;

                if (distance2 > 0)
                {
                    distance += distance2;
                }

                // A strict less-than keeps the first of equal candidates. The result is null when
                // no other ball is on the board.
                if (distance < d)
                {
                    d = distance;
                    tagetBall = ball;
                }
            }

            return tagetBall;
        }

        /// <param name="targetBallPosition">目标unit球在地图中的坐标</param>
        /// <param name="needAttackDistance">攻击 距离 </param>
        public bool InAttactRange(Vector3 targetBallPosition, out int needAttackDistance)
        {
            // Stays 0 whenever the method returns false.
            needAttackDistance = 0;
            var d1 = Mathf.Min(Mathf.Abs(targetBallPosition.x - this.ClientAIParticipant.Position.x),
                Mathf.Abs(targetBallPosition.z - this.ClientAIParticipant.Position.z));

            var d2 = Mathf.Max(Mathf.Abs(targetBallPosition.x - this.ClientAIParticipant.Position.x),
                Mathf.Abs(targetBallPosition.z - this.ClientAIParticipant.Position.z));

            // Reach here is level + 1, capped at 7. This is the same reach ModeMeleeAttack and
            // ModeRangedAttack use in GetMoveTarget.
            var distance2 = d2 - Mathf.Min(this.ClientAIParticipant.Level + 1, 7);

            // The target must be within 0.2 of a straight x or z line through the AI, and no more
            // than 0.2 beyond reach. Example: level 2 gives reach 3. A target at dx = 0.1, dz =
            // 3.1 gives d1 = 0.1 and distance2 = 0.1, so it is in range.
            if (d1 < 0.2f && distance2 <= 0.2)
            {
                // d2 is truncated and then one is added. For the example above, (int)3.1 + 1 = 4.
                needAttackDistance = (int)d2 + 1;

                return true;
            }

            return false;
        }
    }
}
