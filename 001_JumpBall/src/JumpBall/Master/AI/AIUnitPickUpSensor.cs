/*
 * Looks for pickups on tiles around the AI participant. Both methods ask the map controller to
 * fill the shared nearByTiles set with tiles within a radius of the participant, then skip tiles
 * without a pickup. GetNearByPickUpIfIsClosestPlayer keeps pickups this participant is closest to,
 * or that no player is found near. GetShortestStraightLineDistancePickUp returns the single pickup
 * with the highest value per unit of distance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JumpBall.Master.AI
{
    public class AIUnitPickUpSensor : AIUnitSensorBase
    {
        public AIUnitPickUpSensor(ServerPlugin plugin, ClientAIController clientAIController)
            : base(plugin, -1, clientAIController)
        {
        }

        HashSet<ClientTileController> nearByTiles =
            new HashSet<ClientTileController>();

        /// <summary>
        /// nearByPickUps, nearByPickUpsDistances and nearByPickUpsTiles are parallel lists, where
        /// index i refers to the same pickup in all three. They are handed out by reference and
        /// cleared on the next call.
        /// </summary>
        List<PickUp> nearByPickUps =
            new List<PickUp>();

        List<float> nearByPickUpsDistances =
          new List<float>();

        List<ClientTileController> nearByPickUpsTiles =
          new List<ClientTileController>();

        private AIUnitTileSensor AIUnitTileSensor
        {
            get
            {
                return clientAIController.AIUnitSensorManager.AIUnitTileSensor;
            }
        }


        public void GetNearByPickUpIfIsClosestPlayer(int radius, out List<PickUp> pickUps, out List<float> distances, out List<ClientTileController> targetTiles)
        {
            nearByPickUps.Clear();
            nearByPickUpsDistances.Clear();
            nearByPickUpsTiles.Clear();
            pickUps = nearByPickUps;
            distances = nearByPickUpsDistances;
            targetTiles = nearByPickUpsTiles;

            var position = this.ClientAIParticipant.Position;

            var start = new Vector2(position.x, position.z);
            Plugin.ClientGameController.ClientMapController.GetNearByTiles(nearByTiles, this.ClientAIParticipant.Position, radius);

            var tiles = nearByTiles.GetEnumerator();
            while (tiles.MoveNext())
            {
                var tile = tiles.Current;
                if (tile.PickUp == null)
                {
                    continue;
                }

                ClientParticipantBase participant;
                float distance;
                // The tile sensor reports the closest player to this tile and that player's
                // distance. The pickup is kept only if that player is this AI or there is none.
                AIUnitTileSensor.GetClosestPlayerFromTile(tile, 1, out participant, out distance);
                if (participant == clientAIController.clientAIParticipant)
                {
                    nearByPickUps.Add(tile.PickUp);
                    nearByPickUpsDistances.Add(distance);
                    nearByPickUpsTiles.Add(tile);
                }
                else if (participant == null)
                {
                    nearByPickUps.Add(tile.PickUp);
                    // When no player is reported, the distance falls back to the 3D distance from
                    // the AI to the tile.
                    nearByPickUpsDistances.Add(Vector3.Distance(position, tile.Position));
                    nearByPickUpsTiles.Add(tile);
                }
            }
        }

        public void GetShortestStraightLineDistancePickUp(int radius, out PickUp closestPickUp, out float distance, out ClientTileController targetTile)
        {
            closestPickUp = null;
            distance = 0f;
            targetTile = null;

            var position = this.ClientAIParticipant.Position;

            float d = 0;
            var start = new Vector2(position.x, position.z);

            Plugin.ClientGameController.ClientMapController.GetNearByTiles(nearByTiles, this.ClientAIParticipant.Position, radius);
            var tiles = nearByTiles.GetEnumerator();
            while (tiles.MoveNext())
            {
                var tile = tiles.Current;
                if (tile.PickUp == null)
                {
                    continue;
                }
                var end = new Vector2(tile.Position.x, tile.Position.z);
                // Measured on the x/z plane only.
                var moveDistance = Vector2.Distance(end, start);
                // A higher value per distance is better. Example: value 10 at distance 5 gives 2,
                // while value 3 at distance 1 gives 3, so the nearer pickup wins.
                var t = tile.PickUp.Value / moveDistance;

                // The first pickup seen is taken regardless of its ratio. If no tile has a pickup,
                // the outputs stay null, 0 and null.
                if (t > d || closestPickUp == null)
                {
                    d = t;
                    closestPickUp = tile.PickUp;
                    targetTile = tile;
                    distance = moveDistance;
                }
            }
        }

    }


}
