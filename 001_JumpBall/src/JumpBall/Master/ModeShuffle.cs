/*
 * Fallback wandering mode with a constant score of 0.01. It wins only when every other mode scores
 * lower, yet still clears ModeManager's 0 threshold. Think alternates between picking a random map
 * point centred on the origin and waiting until the participant reaches it.
 */
using System;
using UnityEngine;
using JumpBall.Utils;
using Random = System.Random;
using JumpBall.Master.AI;


namespace JumpBall.Master
{
    /// <summary>
    /// 随机移动到某个随机格子
    /// 占领格子技能
    /// </summary>
    public class ModeShuffle : ModeBase
    {
        public ModeShuffle(ClientAIController clientAIController)
            : base(clientAIController)
        {

        }

        public override float GetDesirablility()
        {
            return 0.01f;
        }

        public override void Start()
        {
            // The map size is read when the mode is entered and used for every later point.
            mapSize = this.ClientGameController.ClientMapController.MapSize;
            currentStatus = Status.move;
        }

        /// <summary>
        /// Resetting makes the next entry pick a fresh point.
        /// </summary>
        public override void End()
        {
            currentStatus = Status.move;
        }

        private enum Status
        {
            move,
            moving,
        }

        private Status currentStatus = Status.move;

        private Vector2 mapSize = new Vector2();
        private Vector2 targetPos = new Vector2();

        public override void Think()
        {
            if (currentStatus == Status.move)
            {
                // Seeded with the server timestamp, so two picks in the same millisecond give the
                // same point.
                Random r = new Random(ClientPhotonNetwork.ServerTimestamp);
                // Range is from -x/2 up to x/2. Example: mapSize.x = 20 gives -10 to 10.
                float x = (float)r.NextDouble() * mapSize.x - mapSize.x / 2;
                float z = (float)r.NextDouble() * mapSize.y - mapSize.y / 2;
                targetPos = new Vector2(x, z);
                clientAIController.MoveTarget = targetPos;
                currentStatus = Status.moving;
            }
            else if (currentStatus == Status.moving)
            {
                // Once the utility reports the position matches the target on the plane, the next
                // pass picks a new point.
                if (ParticipantUtils.isVector3Vector2IsSameAtPlat(clientAIController.clientAIParticipant.Position, targetPos))
                {
                    currentStatus = Status.move;
                }
            }
        }

        public override string ToString()
        {
            return "ModeFarmFilpTile";
        }
    }
}
