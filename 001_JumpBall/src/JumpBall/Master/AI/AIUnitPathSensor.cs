/*
 * Finds the cheapest four-way path between two tiles using Dijkstra's method. Only tiles inside
 * the rectangle spanned by the two endpoints are searched. GetAllPossibleTiles seeds the priority
 * queue and the cost table with every tile in that rectangle. FindShortestPath then repeatedly
 * removes the cheapest tile, relaxes its in-rectangle neighbours by a cost set by each neighbour's
 * colour, and records predecessors. The path is rebuilt by walking predecessors back from the
 * target onto a stack. All working collections are fields cleared at the start of each search, so
 * a sensor runs one search at a time.
 */
using System;
using System.Collections.Generic;
using JumpBall.Utils;
using Priority_Queue;
using UnityEngine;

namespace JumpBall.Master.AI
{
    /// <summary>
    /// Dijkstra路径搜索
    /// </summary>
    public class AIUnitPathSensor : AIUnitSensorBase
    {
        /// <summary>
        /// Holds each tile's FindPathNode, with capacity fixed to MAX_FIND_PATH_TILES_COUNT when
        /// the sensor is constructed.
        /// </summary>
        private FastPriorityQueue<ClientTileController.FindPathTileNode> unCheckedQueue;
        private HashSet<ClientTileController> checkedTile = new HashSet<ClientTileController>();

        /// <summary>
        /// Maps each relaxed tile to the tile it was reached from. The source maps to null, which
        /// stops the walk back.
        /// </summary>
        private Dictionary<ClientTileController, ClientTileController> tilesShortestPathRecord =
    new Dictionary<ClientTileController, ClientTileController>();

        /// <summary>
        /// Best known cost per tile. Tiles not yet reached hold Int32.MaxValue.
        /// </summary>
        private Dictionary<ClientTileController, int> tilesPathDistances =
            new Dictionary<ClientTileController, int>();

        /// <summary>
        /// Filled target first, so ToArray yields the source first and the target last.
        /// </summary>
        Stack<ClientTileController> finalPath = new Stack<ClientTileController>();

        public AIUnitPathSensor(ServerPlugin plugin, ClientAIController clientAIController)
            : base(plugin, -1, clientAIController)
        {
            unCheckedQueue = new FastPriorityQueue<ClientTileController.FindPathTileNode>(MAX_FIND_PATH_TILES_COUNT);
        }

        private AIUnitTileSensor AIUnitTileSensor
        {
            get { return clientAIController.AIUnitSensorManager.AIUnitTileSensor; }
        }

        /// <summary>
        /// The queue capacity is read once in the constructor, so changing this later does not
        /// resize existing queues. 36 tiles allows, for example, a 6 by 6 rectangle.
        /// </summary>
        private static int MAX_FIND_PATH_TILES_COUNT = 36;

        public void FindShortestPath(ClientTileController sourceTile, ClientTileController targetTile, out ClientTileController[] path, out int cost)
        {
            //首先得到在这搜索范围内的tile的数量
            //然后根据这些tile，构建出一张图
            //图中的结点有权值，权值相加则为总代价
            //设置开启列表openList，存储未检验过的tile。

            //思路：按Dijkstra算法的流程遍历所有tile

            int rowStartIndex = sourceTile.Column <= targetTile.Column ? sourceTile.Column : targetTile.Column;
            // The "row" bounds hold column numbers and the "col" bounds hold row numbers.
            // Neighbours outside these bounds are ignored below.
            int rowEndIndex = sourceTile.Column <= targetTile.Column ? targetTile.Column : sourceTile.Column;

            int colStartIndex = sourceTile.Row <= targetTile.Row ? sourceTile.Row : targetTile.Row;
            int colEndIndex = sourceTile.Row <= targetTile.Row ? targetTile.Row : sourceTile.Row;


            finalPath.Clear();
            unCheckedQueue.Clear();
            checkedTile.Clear();
            tilesPathDistances.Clear();
            tilesShortestPathRecord.Clear();
            cost = 0;

            // Counts are inclusive. Example: source at column 2, row 1 and target at column 5, row
            // 4 give 4 * 4 = 16 tiles. A 7 by 6 span gives 42 and throws.
            var totalColCount = Math.Abs(sourceTile.Column - targetTile.Column) + 1;
            var totalRowCount = Math.Abs(sourceTile.Row - targetTile.Row) + 1;
            // The check multiplies the inclusive tile counts, matching the number of tiles
            // enqueued.
            if (totalRowCount * totalColCount > MAX_FIND_PATH_TILES_COUNT)
            {
                throw new Exception("tiles count is bigger than MAX_FIND_PATH_TILES_COUNT: " + MAX_FIND_PATH_TILES_COUNT);
            }

            // After this call, every tile of the rectangle is in both the queue and
            // tilesPathDistances, so the dictionary lookups below find their keys.
            GetAllPossibleTiles(sourceTile, targetTile);

            while (unCheckedQueue.Count != 0)
            {
                var currentNode = unCheckedQueue.Dequeue();
                var currentTile = currentNode.ClientTileController;
                // A dequeued tile has its final cost and is never relaxed again.
                checkedTile.Add(currentTile);

                for (int i = 0; i < 4; i++)
                {
                    ClientTileController neighborTile = null;
                    switch (i)
                    {
                        case 0:
                            if (currentTile.RightTile != null && currentTile.RightTile.Column <= rowEndIndex)
                            {
                                neighborTile = currentTile.RightTile;
                            }
                            break;
                        case 1:
                            if (currentTile.UpTile != null && currentTile.UpTile.Row <= colEndIndex)
                            {
                                neighborTile = currentTile.UpTile;
                            }
                            break;
                        case 2:
                            if (currentTile.LeftTile != null && currentTile.LeftTile.Column >= rowStartIndex)
                            {
                                neighborTile = currentTile.LeftTile;
                            }
                            break;
                        case 3:
                            if (currentTile.DownTile != null && currentTile.DownTile.Row >= colStartIndex)
                            {
                                neighborTile = currentTile.DownTile;
                            }
                            break;
                    }

                    if (neighborTile == null)
                    {
                        continue;
                    }
                    if (checkedTile.Contains(neighborTile))
                    {
                        continue;
                    }

                    int potentialNewDistance;

                    // Entering a tile costs 2 if it has the default colour, 1 if it has the AI's
                    // own colour, and 5 for any other colour. Example: source, then a default
                    // tile, then an own-colour tile gives 0 + 2 + 1 = 3.
                    if (neighborTile.Color == ClientTileController.DefaultColor)
                    {
                        potentialNewDistance = tilesPathDistances[currentTile] + 2;
                    }
                    else if (neighborTile.Color == clientAIController.clientAIParticipant.Color)
                    {
                        potentialNewDistance = tilesPathDistances[currentTile] + 1;
                    }
                    else
                    {
                        potentialNewDistance = tilesPathDistances[currentTile] + 5;
                    }

                    if (potentialNewDistance < tilesPathDistances[neighborTile])
                    {
                        tilesShortestPathRecord.Add(neighborTile, currentTile);
                        tilesPathDistances[neighborTile] = potentialNewDistance;

                        // Lowering the node's priority moves it forward in the queue so it is
                        // dequeued in cost order.
                        unCheckedQueue.UpdatePriority(neighborTile.FindPathNode,
                        potentialNewDistance);
                    }

                }
            }

            // Walks predecessors from the target until reaching the source's null entry, pushing
            // each one.
            ClientTileController currentShortestPathTile = targetTile;
            finalPath.Push(targetTile);
            while (true)
            {
                if (tilesShortestPathRecord[currentShortestPathTile] != null)
                {
                    finalPath.Push(tilesShortestPathRecord[currentShortestPathTile]);
                    currentShortestPathTile = tilesShortestPathRecord[currentShortestPathTile];
                }
                else
                {
                    break;
                }
            }
            path = finalPath.ToArray();
            // The cost is the sum of entry costs of every tile after the source. The source itself
            // costs 0.
            cost = tilesPathDistances[targetTile];
        }

        /// <summary>
        /// Enqueues every tile in the endpoint rectangle. The source gets priority and cost 0 and a
        /// null predecessor. Every other tile gets Int32.MaxValue and no predecessor entry until it
        /// is relaxed.
        /// </summary>
        void GetAllPossibleTiles(ClientTileController sourceTile, ClientTileController targetTile)
        {
            int rowStartIndex = sourceTile.Column <= targetTile.Column ? sourceTile.Column : targetTile.Column;
            int rowEndIndex = sourceTile.Column <= targetTile.Column ? targetTile.Column : sourceTile.Column;

            int colStartIndex = sourceTile.Row <= targetTile.Row ? sourceTile.Row : targetTile.Row;
            int colEndIndex = sourceTile.Row <= targetTile.Row ? targetTile.Row : sourceTile.Row;

            for (int i = rowStartIndex; i <= rowEndIndex; i++)
            {
                for (int j = colStartIndex; j <= colEndIndex; j++)
                {
                    var tilesInd = ClientGameController.ClientMapController;
                    // The outer loop variable is a column. The key is MapSize.y * column + row.
                    // Example: MapSize.y = 10, column 3, row 4 gives key 34.
                    var tile = tilesInd.TilesIndexDictionary[(int)(tilesInd.MapSize.y * i) + j];
                    if (tile == sourceTile)
                    {
                        unCheckedQueue.Enqueue(tile.FindPathNode, 0);
                        tilesPathDistances.Add(tile, 0);
                        tilesShortestPathRecord.Add(tile, null);
                    }
                    else
                    {
                        unCheckedQueue.Enqueue(tile.FindPathNode, Int32.MaxValue);
                        tilesPathDistances.Add(tile, Int32.MaxValue);
                    }
                }
            }
        }
    }
}
