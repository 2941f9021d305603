/*
 * Builds and queries a rectangular grid of ClientTileController tiles on the XZ plane, keyed by an
 * index equal to column times the row count plus row, where the column follows x and the row
 * follows z. The constructor creates every tile and links each one to its four neighbours. Later
 * queries either compute indices directly (coordinate lookup, attack shapes) or walk those links
 * (nearby and ring lookups). GetRotateTiles builds cross, diagonal or square coverage sets that
 * stop at or skip tiles flagged with rock or dirt boxes. The remaining methods draw random
 * positions inside the map and flatten per-tile colour, skin, owner and pickup data into parallel
 * lists in index order.
 */
using JumpBall.MasterClientShare;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JumpBall.Master
{
    public class ClientMapController
    {
        /// <summary>
        /// Holds the plugin without keeping it alive; the Plugin property returns null once it has
        /// been collected, and members that dereference Plugin (RandomBornPosition, GetTilesInfo's
        /// colour pass) then throw.
        /// </summary>
        private System.WeakReference _weakReferenceToPlugin;
        /// <summary>
        /// x is the width in tiles along world x and y is the depth in tiles along world z; indices
        /// use MapSize.y as the stride, so each run of MapSize.y consecutive indices shares one x.
        /// </summary>
        public Vector2 MapSize;
        /// <summary>
        /// Half extents used by IsPositionInMap as inclusive bounds; on a 10 by 8 map they are 5
        /// and 4, so x in [-5, 5] and z in [-4, 4] counts as inside.
        /// </summary>
        public float MapSizeMaxX;
        public float MapSizeMaxZ;
        /// <summary>
        /// Shared generator for the random position methods; System.Random.Next(min, max) never
        /// returns max.
        /// </summary>
        System.Random random = new System.Random();
        /// <summary>
        /// Selects the arm pattern GetRotateTiles walks: X_WORD_SHAPE follows the four diagonals,
        /// RECT_SHAPE the diagonals, the straight lines and the tiles between them, and
        /// TEN_WORD_SHAPE (also the fallback for any other value) the straight lines along the
        /// centre's row and column.
        /// </summary>
        public enum CLIP_SHAPE
        {
            TEN_WORD_SHAPE,
            X_WORD_SHAPE,
            RECT_SHAPE
        }

        /// <summary>
        /// Filled once by the constructor and not changed here afterwards; GetTilesInfo reads keys
        /// 0 through Count - 1 in turn, so the indices must stay contiguous.
        /// </summary>
        private Dictionary<int, ClientTileController> _TilesIndexDictionary = new Dictionary<int, ClientTileController>();

        public Dictionary<int, ClientTileController> TilesIndexDictionary
        {
            get
            {
                return _TilesIndexDictionary;
            }
        }

        /// <summary>
        /// Creates MapSize.x columns of MapSize.y tiles, column by column, and links neighbours as
        /// it goes. The left link uses index - MapSize.y and the down link index - 1, and both
        /// tiles exist by then only if the computed index follows this loop order; otherwise the
        /// dictionary indexer throws. Two positions that round to the same index would make Add
        /// throw.
        /// </summary>
        public ClientMapController(ServerPlugin plugin, Vector2 mapSize)
        {
            MapSize = mapSize;
            MapSizeMaxX = MapSize.x / 2;
            MapSizeMaxZ = MapSize.y / 2;
            _weakReferenceToPlugin = new System.WeakReference(plugin);
            for (int i = 0; i < mapSize.x; i++)
            {
                for (int j = 0; j < mapSize.y; j++)
                {
                    // x starts at minus half the width, shifted by
                    // ParametersManager.TILE_INTERNAL, and rises one unit per column; z does the
                    // same per row, and the height is 0.
                    float posX = (0 - mapSize.x / 2 + ParametersManager.TILE_INTERNAL + i);
                    int posY = 0;
                    float posZ = (0 - mapSize.y / 2 + ParametersManager.TILE_INTERNAL + j);
                    Vector3 pos = new Vector3(posX, posY, posZ);
                    int index = CalculateTileIndexByPos(pos);
                    ClientTileController crtTile = new ClientTileController(Plugin, pos, index, j, i);
                    TilesIndexDictionary.Add(index, crtTile);
                    // Only tiles past the first column (index at least the column height) have a
                    // left neighbour; the link is set in both directions.
                    if (index >= Mathf.RoundToInt(MapSize.y))
                    {
                        ClientTileController leftTileController = TilesIndexDictionary[index - Mathf.RoundToInt(MapSize.y)];
                        crtTile.LeftTile = leftTileController;
                        leftTileController.RightTile = crtTile;
                    }
                    // A remainder of zero marks row 0 of a column, which has no down neighbour;
                    // without this test the tile at index - 1 would be the top tile of the
                    // previous column.
                    if (index % Mathf.RoundToInt(MapSize.y) != 0)
                    {
                        ClientTileController downTileController = TilesIndexDictionary[index - 1];
                        crtTile.DownTile = downTileController;
                        downTileController.UpTile = crtTile;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null after the plugin has been garbage collected, since casting a null Target
        /// yields null.
        /// </summary>
        public ServerPlugin Plugin
        {
            get
            {
                ServerPlugin targetPlugin = null;
                targetPlugin = (ServerPlugin)_weakReferenceToPlugin.Target;
                return targetPlugin;
            }
        }

        /// <summary>
        /// Edges count as inside, so a point exactly on the border still reaches
        /// CalculateTileIndexByPos, which clamps it to the outermost tile.
        /// </summary>
        public bool IsPositionInMap(Vector3 position)
        {
            float x = position.x;
            float z = position.z;
            if (x > MapSizeMaxX || x < -MapSizeMaxX || z > MapSizeMaxZ || z < -MapSizeMaxZ)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null off the map and otherwise the tile whose centre is nearest after rounding;
        /// see CalculateTileIndexByPos.
        /// </summary>
        public ClientTileController GetTileWithCoordinate(Vector3 position)
        {
            if (!IsPositionInMap(position))
            {
                return null;
            }
            int tileIndex = CalculateTileIndexByPos(position);
            ClientTileController tile = TilesIndexDictionary[tileIndex];
            return tile;
        }

        /// <summary>
        /// Inverse of CalculateTileIndexByPos for tile centres: on a 10 by 8 map xstart is -4.5 and
        /// zstart -3.5, so index 19 gives column 2, row 3 and the centre (-2.5, 0, -0.5).
        /// </summary>
        private Vector3 GetPosByTileIndex(int index)
        {
            float xstart = -(MapSize.x - 1) / 2;
            float zstart = -(MapSize.y - 1) / 2;
            int indexOnCol = index % (int)(MapSize.y);
            int indexOnRow = index / (int)(MapSize.y);

            return new Vector3(xstart + indexOnRow, 0, zstart + indexOnCol);
        }
        /// <summary>
        /// 计算地板块索引（从左到右递增，从下到上递增）
        /// </summary>
        /// <param name="pos"></param>
        public int CalculateTileIndexByPos(Vector3 pos)
        {
            // xstart and zstart are the centres of the first column and row, so subtracting them
            // and rounding gives the nearest column and row; Mathf.RoundToInt sends exact halves
            // to the even integer.
            float xstart = -(MapSize.x - 1) / 2;
            float zstart = -(MapSize.y - 1) / 2;
            int colIndex = Mathf.RoundToInt(pos.x - xstart);
            // Out-of-range values are clamped, so every position maps to some index; a caller that
            // needs a miss must test IsPositionInMap first, as GetTileWithCoordinate does.
            if (colIndex < 0)
            {
                colIndex = 0;
            }
            if (colIndex >= MapSize.x)
            {
                colIndex = (int)MapSize.x - 1;
            }
            int rowIndex = Mathf.RoundToInt(pos.z - zstart);
            if (rowIndex < 0)
            {
                rowIndex = 0;
            }
            if (rowIndex >= MapSize.y)
            {
                rowIndex = (int)MapSize.y - 1;
            }
            // Worked example on a 10 by 8 map: position (-2.5, 0, -0.5) gives column round(2) = 2
            // and row round(3) = 3, so the index is 2 * 8 + 3 = 19.
            return colIndex * (int)MapSize.y + rowIndex;
        }
        /// <summary>
        /// 获取粉碎蘑菇可覆盖地块
        /// </summary>
        /// <param name="centerTilePosition"></param>
        /// <param name="attackDistances"></param>
        /// <param name="shape">范围形状</param>
        /// <returns></returns>
        public List<ClientTileController> GetRotateTiles(Vector3 centerTilePosition, Vector4 attackDistances, CLIP_SHAPE shape)
        {
            // The components set how many steps each arm runs. w bounds the first loop (row
            // decreasing in the cross), z the second (row increasing), x the third (column
            // decreasing) and y the fourth (column increasing). The int cast drops fractions.
            int directionZMax = (int)attackDistances.x;
            int directionZMin = (int)attackDistances.y;
            int directionXMax = (int)attackDistances.z;
            int directionXMin = (int)attackDistances.w;
            List<ClientTileController> tiles = new List<ClientTileController>();
            Vector2 v2pos = new Vector2();
            int mapSizeY = (int)MapSize.y;
            int mapSizeX = (int)MapSize.x;
            // The index comes from the raw, clamped position, but the null test below uses the
            // in-map check, so an off-map centre returns null instead of using an edge tile.
            int centerTileIndex = CalculateTileIndexByPos(centerTilePosition);
            ClientTileController centerTile = GetTileWithCoordinate(centerTilePosition);
            if (centerTile == null) return null;
            v2pos.x = centerTile.Position.x;
            v2pos.y = centerTile.Position.z;
            // mapBounds holds the column range [column - x, column + y] and the row range [row -
            // w, row + z], clipped at 0 below and at the map size above; only the RECT_SHAPE fill
            // tiles (directions 9 to 12) are checked against it.
            Vector4 mapBounds = new Vector4(Mathf.Max(centerTileIndex / mapSizeY - directionZMax, 0), Mathf.Min(centerTileIndex / mapSizeY + directionZMin, mapSizeX),//x轴边界
                                            Mathf.Max(centerTileIndex % mapSizeY - directionXMin, 0), Mathf.Min(centerTileIndex % mapSizeY + directionXMax, mapSizeY));//z轴边界

            // First arm. Step 0 is the centre itself, which is never added; outside RECT_SHAPE it
            // still ends the arm at once if the centre has a rock or dirt box. In the X shape each
            // step adds one column and one row (index + mapSizeY + 1); in the cross it moves one
            // row down in the same column (index - 1).
            for (int OTL_DIRECTION = 0; OTL_DIRECTION <= directionXMin; OTL_DIRECTION++)
            {
                // 1 向右下斜 西北角
                // 2 向下垂直 北角
                // 3 向左下斜 东北角
                // 4 向左垂直 东角
                // 5 向左上斜 东南角
                // 6 向上垂直 南角
                // 7 向右上斜 西南角
                // 8 向右垂直 西角

                // 9 从左上积极*对角线
                // 10 从左下积极#对角线
                // 11 从右上积极/对角线
                // 12 从右下积极\对角线

                Vector3 rotatePos = new Vector3();
                // For the non-RECT shapes, needAdd defers the add until after the rock test below,
                // so a rock tile is never added.
                int result = -1;
                bool needAdd = false;
                switch (shape)
                {
                    case CLIP_SHAPE.X_WORD_SHAPE:
                        rotatePos.x = 1;
                        rotatePos.y = -1;
                        // Direction 1 rejects steps that wrapped around a column: on an 8-row map
                        // a centre in row 7 of column 2 has index 23, one step gives 32, which is
                        // row 0 of column 4, so its row is not greater and the tile is dropped.
                        result = centerTileIndex + OTL_DIRECTION * (mapSizeY + 1);
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 1) && TilesIndexDictionary.ContainsKey(result))
                        {
                            needAdd = true;
                        }
                        break;
                    case CLIP_SHAPE.RECT_SHAPE:
                        // RECT_SHAPE adds the diagonal tile, the straight tile in the same column,
                        // and then the tiles between them. Rock tiles are skipped one by one and
                        // never end the arm, so every step up to the distance is tried.
                        result = centerTileIndex + OTL_DIRECTION * (mapSizeY + 1);
                        rotatePos.x = 1;
                        rotatePos.y = -1;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 1) && TilesIndexDictionary.ContainsKey(result) && !IsTileBlocked(result))
                        {
                            CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                        }

                        rotatePos = Vector3.zero;
                        result = centerTileIndex - OTL_DIRECTION;
                        rotatePos.x = -1;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 2) && TilesIndexDictionary.ContainsKey(result) && !IsTileBlocked(result))
                        {
                            CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                        }
                        // Fills row (centre row - OTL_DIRECTION) at columns centre ± _cur for each
                        // _cur below OTL_DIRECTION. With the straight tile and the corners reached
                        // by the third and fourth arms' diagonals, this covers that row from
                        // column - OTL_DIRECTION to column + OTL_DIRECTION when the distances
                        // allow.
                        for (int _cur = 1; _cur < OTL_DIRECTION; _cur++)
                        {
                            rotatePos.x = -1;
                            int result1 = result + mapSizeY * _cur;
                            // Worked example: with OTL_DIRECTION 3 and _cur 1, the fill tile is at
                            // column + 1, row - 3, and direction 9 rejects it if either it or the
                            // tile at row - 2 in the same column has a rock.
                            if (result1 != centerTileIndex && IsInAttackDistances(centerTileIndex, result1, mapSizeY, 9, mapBounds) && TilesIndexDictionary.ContainsKey(result1))
                            {
                                CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result1], tiles);
                            }
                            result1 = result - mapSizeY * _cur;
                            if (result1 != centerTileIndex && IsInAttackDistances(centerTileIndex, result1, mapSizeY, 9, mapBounds) && TilesIndexDictionary.ContainsKey(result1))
                            {
                                CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result1], tiles);
                            }
                        }


                        break;
                    case CLIP_SHAPE.TEN_WORD_SHAPE:
                    default:
                        rotatePos.x = -1;
                        result = centerTileIndex - OTL_DIRECTION;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 2) && TilesIndexDictionary.ContainsKey(result))
                        {
                            needAdd = true;
                        }

                        break;
                }

                // Outside RECT_SHAPE a rock tile ends the arm before it can be added, while a dirt
                // tile, tested after the add, is included and then ends the arm. An index with no
                // tile is neither, so the loop just runs out its step count.
                if (shape != CLIP_SHAPE.RECT_SHAPE && IsTileBlocked(result))
                {
                    break;
                }
                if (needAdd)
                {
                    CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                }
                if (shape != CLIP_SHAPE.RECT_SHAPE && IsTileStopped(result))
                {
                    break;
                }
            }
            // Second arm, bounded by z: the X shape moves one column back and one row up per step
            // (index + 1 - mapSizeY); the cross moves one row up in the same column.
            for (int OTL_DIRECTION = 0; OTL_DIRECTION <= directionXMax; OTL_DIRECTION++)
            {
                Vector3 rotatePos = new Vector3();
                int result = -1;
                bool needAdd = false;
                switch (shape)
                {
                    case CLIP_SHAPE.X_WORD_SHAPE:
                        rotatePos.x = 1;
                        rotatePos.y = 1;
                        result = centerTileIndex + OTL_DIRECTION * (1 - mapSizeY);
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 3) && TilesIndexDictionary.ContainsKey(result))
                        {
                            needAdd = true;
                        }

                        break;
                    case CLIP_SHAPE.RECT_SHAPE:

                        result = centerTileIndex + OTL_DIRECTION * (1 - mapSizeY);
                        rotatePos.x = 1;
                        rotatePos.y = -1;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 3) && TilesIndexDictionary.ContainsKey(result) && !IsTileBlocked(result))
                        {
                            CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                        }

                        rotatePos = Vector3.zero;
                        result = centerTileIndex + OTL_DIRECTION;
                        rotatePos.x = 1;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 4) && TilesIndexDictionary.ContainsKey(result) && !IsTileBlocked(result))
                        {
                            CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                        }
                        // Fills row (centre row + OTL_DIRECTION) at columns centre ± _cur;
                        // direction 10 checks the fill tile and the tiles below it in its column,
                        // toward the centre row, for rocks.
                        for (int _cur = 1; _cur < OTL_DIRECTION; _cur++)
                        {
                            rotatePos.x = 1;
                            int result1 = result + mapSizeY * _cur;
                            if (result1 != centerTileIndex && IsInAttackDistances(centerTileIndex, result1, mapSizeY, 10, mapBounds) && TilesIndexDictionary.ContainsKey(result1))
                            {
                                CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result1], tiles);
                            }
                            result1 = result - mapSizeY * _cur;
                            if (result1 != centerTileIndex && IsInAttackDistances(centerTileIndex, result1, mapSizeY, 10, mapBounds) && TilesIndexDictionary.ContainsKey(result1))
                            {
                                CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result1], tiles);
                            }
                        }
                        break;
                    case CLIP_SHAPE.TEN_WORD_SHAPE:
                    default:
                        rotatePos.x = 1;
                        result = centerTileIndex + OTL_DIRECTION;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 4) && TilesIndexDictionary.ContainsKey(result))
                        {
                            needAdd = true;
                        }
                        break;
                }

                if (shape != CLIP_SHAPE.RECT_SHAPE && IsTileBlocked(result))
                {
                    break;
                }
                if (needAdd)
                {
                    CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                }
                if (shape != CLIP_SHAPE.RECT_SHAPE && IsTileStopped(result))
                {
                    break;
                }
            }

            // Third arm, bounded by x: the X shape moves one column back and one row down per step
            // (index - 1 - mapSizeY); the cross moves one column back in the same row.
            for (int OTL_DIRECTION = 0; OTL_DIRECTION <= directionZMax; OTL_DIRECTION++)
            {
                Vector3 rotatePos = new Vector3();
                int result = -1;
                bool needAdd = false;
                switch (shape)
                {
                    case CLIP_SHAPE.X_WORD_SHAPE:
                        rotatePos.x = -1;
                        rotatePos.y = 1;
                        result = centerTileIndex - OTL_DIRECTION * (1 + mapSizeY);
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 5) && TilesIndexDictionary.ContainsKey(result))
                        {
                            needAdd = true;
                        }

                        break;
                    case CLIP_SHAPE.RECT_SHAPE:
                        result = centerTileIndex - OTL_DIRECTION * (1 + mapSizeY);
                        rotatePos.x = -1;
                        rotatePos.y = 1;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 5) && TilesIndexDictionary.ContainsKey(result) && !IsTileBlocked(result))
                        {
                            CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                        }

                        rotatePos = Vector3.zero;
                        result = centerTileIndex - OTL_DIRECTION * mapSizeY;
                        rotatePos.y = 1;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 6) && TilesIndexDictionary.ContainsKey(result) && !IsTileBlocked(result))
                        {
                            CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                        }
                        // Fills column (centre column - OTL_DIRECTION) at rows centre ± _cur;
                        // direction 11 checks the fill tile and the tiles toward the centre column
                        // in its row for rocks.
                        for (int _cur = 1; _cur < OTL_DIRECTION; _cur++)
                        {
                            rotatePos.y = 1;
                            int result1 = result + _cur;
                            if (result1 != centerTileIndex && IsInAttackDistances(centerTileIndex, result1, mapSizeY, 11, mapBounds) && TilesIndexDictionary.ContainsKey(result1))
                            {
                                CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result1], tiles);
                            }
                            result1 = result - _cur;
                            if (result1 != centerTileIndex && IsInAttackDistances(centerTileIndex, result1, mapSizeY, 11, mapBounds) && TilesIndexDictionary.ContainsKey(result1))
                            {
                                CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result1], tiles);
                            }
                        }
                        break;
                    case CLIP_SHAPE.TEN_WORD_SHAPE:
                    default:
                        rotatePos.y = 1;
                        result = centerTileIndex - OTL_DIRECTION * mapSizeY;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 6) && TilesIndexDictionary.ContainsKey(result))
                        {
                            needAdd = true;
                        }
                        break;
                }

                if (shape != CLIP_SHAPE.RECT_SHAPE && IsTileBlocked(result))
                {
                    break;
                }
                if (needAdd)
                {
                    CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                }
                if (shape != CLIP_SHAPE.RECT_SHAPE && IsTileStopped(result))
                {
                    break;
                }
            }


            // Fourth arm, bounded by y: the X shape moves one column forward and one row down per
            // step (index + mapSizeY - 1); the cross moves one column forward in the same row.
            for (int OTL_DIRECTION = 0; OTL_DIRECTION <= directionZMin; OTL_DIRECTION++)
            {
                Vector3 rotatePos = new Vector3();
                int result = -1;
                bool needAdd = false;
                switch (shape)
                {
                    case CLIP_SHAPE.X_WORD_SHAPE:
                        rotatePos.x = -1;
                        rotatePos.y = -1;
                        result = centerTileIndex - OTL_DIRECTION * (1 - mapSizeY);
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 7) && TilesIndexDictionary.ContainsKey(result))
                        {
                            needAdd = true;
                        }
                        break;
                    case CLIP_SHAPE.RECT_SHAPE:
                        result = centerTileIndex - OTL_DIRECTION * (1 - mapSizeY);
                        rotatePos.x = -1;
                        rotatePos.y = -1;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 7) && TilesIndexDictionary.ContainsKey(result) && !IsTileBlocked(result))
                        {
                            CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                        }

                        rotatePos = Vector3.zero;
                        result = centerTileIndex + OTL_DIRECTION * mapSizeY;
                        rotatePos.y = -1;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 8) && TilesIndexDictionary.ContainsKey(result) && !IsTileBlocked(result))
                        {
                            CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                        }
                        // Fills column (centre column + OTL_DIRECTION) at rows centre ± _cur;
                        // direction 12 checks the fill tile and the tiles back toward the centre
                        // column in its row for rocks.
                        for (int _cur = 1; _cur < OTL_DIRECTION; _cur++)
                        {
                            rotatePos.y = -1;
                            int result1 = result + _cur;
                            if (result1 != centerTileIndex && IsInAttackDistances(centerTileIndex, result1, mapSizeY, 12, mapBounds) && TilesIndexDictionary.ContainsKey(result1))
                            {
                                CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result1], tiles);
                            }
                            result1 = result - _cur;
                            if (result1 != centerTileIndex && IsInAttackDistances(centerTileIndex, result1, mapSizeY, 12, mapBounds) && TilesIndexDictionary.ContainsKey(result1))
                            {
                                CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result1], tiles);
                            }
                        }
                        break;
                    case CLIP_SHAPE.TEN_WORD_SHAPE:
                    default:
                        rotatePos.y = -1;
                        result = centerTileIndex + OTL_DIRECTION * mapSizeY;
                        if (result != centerTileIndex && IsInAttackDistances(centerTileIndex, result, mapSizeY, 8) && TilesIndexDictionary.ContainsKey(result))
                        {
                            needAdd = true;
                        }
                        break;
                }

                if (shape != CLIP_SHAPE.RECT_SHAPE && IsTileBlocked(result))
                {
                    break;
                }
                if (needAdd)
                {
                    CheckAndAddTileToRotateTilesResult(TilesIndexDictionary[result], tiles);
                }
                if (shape != CLIP_SHAPE.RECT_SHAPE && IsTileStopped(result))
                {
                    break;
                }
            }
            // Every add is guarded by result != centerTileIndex, so the centre tile never appears.
            // Entries follow the order of the four arms.
            return tiles;
        }

        /// <summary>
        /// Skips a tile already in the list, so each tile appears at most once; List.Contains makes
        /// each call linear in the list length.
        /// </summary>
        private void CheckAndAddTileToRotateTilesResult(ClientTileController tile, List<ClientTileController> result)
        {
            if (result.Contains(tile))
            {
                return;
            }
            result.Add(tile);
        }

        /// <summary>
        /// An index with no tile (off the map or negative) counts as not blocked, which lets the
        /// arm loops keep stepping past the map edge without ending.
        /// </summary>
        private bool IsTileBlocked(int checkTileIndex)
        {
            if (!TilesIndexDictionary.ContainsKey(checkTileIndex))
            {
                return false;
            }
            ClientTileController checkTile = TilesIndexDictionary[checkTileIndex];
            return checkTile.IsHaveRockBox;
        }

        /// <summary>
        /// Same lookup for the dirt-box flag; GetRotateTiles adds such a tile and then ends the
        /// arm.
        /// </summary>
        private bool IsTileStopped(int checkTileIndex)
        {
            if (!TilesIndexDictionary.ContainsKey(checkTileIndex))
            {
                return false;
            }
            ClientTileController checkTile = TilesIndexDictionary[checkTileIndex];
            return checkTile.IsHaveDirtBox;
        }
        /// <summary>
        /// Overload for directions 1 to 8, which never read the limit, so the zero vector has no
        /// effect.
        /// </summary>
        private bool IsInAttackDistances(int centerTileIndex, int checkTileIndex, int mapSizeY, int dic)
        {
            return IsInAttackDistances(centerTileIndex, checkTileIndex, mapSizeY, dic, Vector4.zero);
        }
        /// <summary>
        /// Splits each index into column (index / mapSizeY) and row (index % mapSizeY). Directions
        /// 1, 3, 5 and 7 require the tile to lie strictly inside that diagonal quadrant, 2 and 4
        /// the same column, and 6 and 8 the same row. Directions 9 to 12 are set only by the second
        /// switch, and any other value returns false.
        /// </summary>
        private bool IsInAttackDistances(int centerTileIndex, int checkTileIndex, int mapSizeY, int dic, Vector4 limit)
        {
            bool isIn = false;
            switch (dic)
            {
                case 1: isIn = (checkTileIndex == centerTileIndex) || (checkTileIndex / mapSizeY > centerTileIndex / mapSizeY && (checkTileIndex % mapSizeY) > (centerTileIndex % mapSizeY)); break;//    1 向右下斜 西北角
                case 3: isIn = (checkTileIndex == centerTileIndex) || (checkTileIndex / mapSizeY < centerTileIndex / mapSizeY && (checkTileIndex % mapSizeY) > (centerTileIndex % mapSizeY)); break;//    3 向左下斜 东北角
                case 5: isIn = (checkTileIndex == centerTileIndex) || (checkTileIndex / mapSizeY < centerTileIndex / mapSizeY && (checkTileIndex % mapSizeY) < (centerTileIndex % mapSizeY)); break;//    5 向左上斜 东南角
                case 7: isIn = (checkTileIndex == centerTileIndex) || (checkTileIndex / mapSizeY > centerTileIndex / mapSizeY && (checkTileIndex % mapSizeY) < (centerTileIndex % mapSizeY)); break;//    7 向右上斜 西南角

                case 2:
                // Used for row steps (index ± k): on an 8-row map one step down from index 16
                // (column 2, row 0) gives 15, which is in column 1, so it fails.
                case 4: isIn = (centerTileIndex / mapSizeY == checkTileIndex / mapSizeY); break;// 2 向下垂直 北角 4 向左垂直 东角

                case 6:
                // Used for column steps (index ± k * mapSizeY), which keep the row; steps past the
                // first or last column produce indices with no tile, which ContainsKey rejects at
                // the call site.
                case 8: isIn = (centerTileIndex % mapSizeY == checkTileIndex % mapSizeY); break;//    6 向上垂直 南角    8 向右垂直 西角
            }
            
            switch (dic)
            {
                case 9:
                    isIn = true;
                    // Scans from the fill tile (i = 0) up to i = rowDiff - colDiff - 1 rows toward
                    // the centre in the same column and fails on the first rock; if the bound is
                    // negative the loop does not run and the rock test passes.
                    for (int i = centerTileIndex % mapSizeY - checkTileIndex % mapSizeY - Mathf.Abs(centerTileIndex / mapSizeY - checkTileIndex / mapSizeY) - 1; i >= 0; i--)
                    {
                        isIn = !IsTileBlocked(checkTileIndex + i);
                        if (!isIn)
                        {
                            break;
                        }
                    }
                    // The column must then lie in [limit.x, limit.y] and the row in [limit.z,
                    // limit.w], the clipped reach that GetRotateTiles passes as mapBounds.
                    isIn &= (checkTileIndex / mapSizeY >= limit.x && checkTileIndex / mapSizeY <= limit.y && checkTileIndex % mapSizeY >= limit.z && checkTileIndex % mapSizeY <= limit.w);

                    break;//    9 从左上积极*对角线
                case 10:
                    isIn = true;
                    // Mirror of direction 9 for fill rows above the centre: scans from the fill
                    // tile downward (checkIndex - i) toward the centre row.
                    for (int i = Mathf.Abs(checkTileIndex % mapSizeY - centerTileIndex % mapSizeY) - Mathf.Abs((centerTileIndex / mapSizeY - checkTileIndex / mapSizeY)) - 1; i >= 0; i--)
                    {
                        isIn = !IsTileBlocked(checkTileIndex - i);
                        if (!isIn)
                        {
                            break;
                        }
                    }
                    isIn &= (checkTileIndex / mapSizeY >= limit.x && checkTileIndex / mapSizeY <= limit.y && checkTileIndex % mapSizeY >= limit.z && checkTileIndex % mapSizeY <= limit.w);

                    break;//    10 从左下积极#对角线
                case 11:
                    isIn = true;
                    // For fill tiles in a column left of the centre: scans colDiff - rowDiff tiles
                    // from the fill tile toward the centre column (checkIndex + i * mapSizeY).
                    // With OTL_DIRECTION 3 and _cur 1, this is the tile itself and the one a
                    // column nearer.
                    for (int i = 0; i < Mathf.Abs(checkTileIndex / mapSizeY - centerTileIndex / mapSizeY) - Mathf.Abs((checkTileIndex % mapSizeY - centerTileIndex % mapSizeY)); i++)
                    {
                        isIn = !IsTileBlocked(checkTileIndex + i * mapSizeY);
                        if (!isIn)
                        {
                            break;
                        }
                    }
                    isIn &= (checkTileIndex / mapSizeY >= limit.x && checkTileIndex / mapSizeY <= limit.y && checkTileIndex % mapSizeY >= limit.z && checkTileIndex % mapSizeY <= limit.w);

                    break;//    11 从右上积极/对角线
                case 12:
                    isIn = true;
                    // Mirror of direction 11 for columns right of the centre, stepping back by
                    // mapSizeY per column.
                    for (int i = Mathf.Abs(centerTileIndex / mapSizeY - checkTileIndex / mapSizeY) - Mathf.Abs((centerTileIndex % mapSizeY - checkTileIndex % mapSizeY)) - 1; i >= 0; i--)
                    {
                        isIn = !IsTileBlocked(checkTileIndex - i * mapSizeY);
                        if (!isIn)
                        {
                            break;
                        }

                    }
                    isIn &= (checkTileIndex / mapSizeY >= limit.x && checkTileIndex / mapSizeY <= limit.y && checkTileIndex % mapSizeY >= limit.z && checkTileIndex % mapSizeY <= limit.w);

                    break;//    12 从右下积极\对角线
            }
            return isIn;
        }

        /// <summary>
        /// In AR mode the range spans the tile-centre half extent; otherwise it is pulled in by one
        /// tile on each side. Non-AR 10 by 8 example: mapSizeX 3.5 gives Next(-3, 3), so x is -3 to
        /// 2; mapSizeZ 2.5 gives Next(-2, 2), so z is -2 to 1. The map must be large enough that
        /// the lower bound does not exceed the upper, or Random.Next throws.
        /// </summary>
        public Vector3 RandomBornPosition()
        {
            float mapSizeX, mapSizeZ;
            if (Plugin.ClientGameController.IsAR)
            {
                mapSizeX = (MapSize.x - 1) / 2;
                mapSizeZ = (MapSize.y - 1) / 2;
            }
            else
            {
                mapSizeX = (MapSize.x - 1) / 2 - 1;
                mapSizeZ = (MapSize.y - 1) / 2 - 1;
            }
            return new Vector3(random.Next((int)(-mapSizeX + 0.5), (int)(mapSizeX - 0.5)), 4, random.Next((int)(-mapSizeZ + 0.5), (int)(mapSizeZ - 0.5)));
        }

        /// <summary>
        /// Same range as the AR branch of RandomBornPosition: on a 10 by 8 map x comes from
        /// Next(-4, 4), giving -4 to 3, and z from Next(-3, 3), giving -3 to 2.
        /// </summary>
        public Vector3 RandomPosition()
        {
            float mapSizeX = (MapSize.x - 1) / 2;
            float mapSizeZ = (MapSize.y - 1) / 2;
            return new Vector3(random.Next((int)(-mapSizeX + 0.5), (int)(mapSizeX - 0.5)), 4, random.Next((int)(-mapSizeZ + 0.5), (int)(mapSizeZ - 0.5)));
        }

        /// <summary>
        /// Clips the square of half-size radius around center to the tile-centre extents and
        /// truncates each bound toward zero. Next excludes the upper bound, so with center x 0 and
        /// radius 2 on a 10-wide map, x is -2 to 1.
        /// </summary>
        public Vector3 RandomPosition(Vector3 center, int radius)
        {
            float mapSizeX = (MapSize.x - 1) / 2;
            float mapSizeZ = (MapSize.y - 1) / 2;
            float maxX = center.x + radius > mapSizeX ? mapSizeX : center.x + radius;
            float maxZ = center.z + radius > mapSizeZ ? mapSizeZ : center.z + radius;
            float minX = center.x - radius < -mapSizeX ? -mapSizeX : center.x - radius;
            float minZ = center.z - radius < -mapSizeZ ? -mapSizeZ : center.z - radius;
            return new Vector3(random.Next((int)(minX), (int)(maxX)), 4,
                random.Next((int)(minZ), (int)(maxZ)));
        }

        /// <summary>
        /// Set before the colour pass runs, so colours are applied at most once and a pass that
        /// throws is not retried on later calls.
        /// </summary>
        bool _isInitTilesColor = false;
        /// <summary>
        /// Produces four parallel lists with one entry per tile in index order: colour id, skin id
        /// parsed as a byte, owner player id, and pickup value.
        /// </summary>
        public void GetTilesInfo(out List<byte> tilesColor, out List<byte> tilesSkinId, out List<int> pickUpsValue, out List<byte> ownerPlayerIds)
        {
            if (!_isInitTilesColor)
            {
                _isInitTilesColor = true;
                Dictionary<int, string> TilesColorDictionary = DynamicInfoUtility.RandomMapColors();
                Dictionary<byte, string> colorDictionary = Plugin.ClientGameController.GameLogic.GetAllColors();
                // Inverts the id-to-name colour table so names from the random map can become ids;
                // two ids sharing a name would make Add throw.
                Dictionary<string, byte> colorReveseDictionary = new Dictionary<string, byte>();
                foreach (var item in colorDictionary)
                {
                    colorReveseDictionary.Add(item.Value, item.Key);
                }
                // Random colours are applied only when the map has the endless dimensions and a
                // colour table was returned; otherwise tile colours stay as they are.
                if ((int)(MapSize.x) == ParametersManager.EndlessMapSizeX && (int)(MapSize.y) == ParametersManager.EndlessMapSizeY
                    && TilesColorDictionary != null)
                {
                    foreach (var item in TilesIndexDictionary)
                    {
                        int key = item.Key;
                        ClientTileController value = item.Value;
                        // A tile whose entry is the empty string keeps its current colour. The
                        // table must contain every tile index, since this lookup sits outside the
                        // try block and would throw.
                        if (TilesColorDictionary[key] != string.Empty)
                        {
                            try
                            {
                                value.Color = colorReveseDictionary[TilesColorDictionary[key]];
                            }
                            catch (Exception ex)
                            {
                                // A name missing from the reverse table is logged and the
                                // exception rethrown, so the call ends without filling the output
                                // lists.
                                Logger.ErrorFormat("color not exist :{0}", TilesColorDictionary[key]);
                                throw ex;
                            }
                        }
                    }
                }
            }

            tilesColor = new List<byte>();
            tilesSkinId = new List<byte>();
            pickUpsValue = new List<int>();
            ownerPlayerIds = new List<byte>();
            // Looks tiles up by consecutive integer keys, relying on the constructor having
            // produced indices 0 through Count - 1.
            for (int i = 0; i < TilesIndexDictionary.Count; i++)
            {
                ClientTileController tile = TilesIndexDictionary[i];
                tilesColor.Add(tile.Color);
                // SkinId must be a decimal string in 0 to 255, or byte.Parse throws.
                tilesSkinId.Add(byte.Parse(tile.SkinId));
                if (tile.Owner == null)
                {
                    // 0 marks a tile with no owner.
                    ownerPlayerIds.Add(0);
                }
                else
                {
                    ownerPlayerIds.Add(tile.Owner.PlayerId);
                }
                if (tile.PickUp != null)
                {
                    pickUpsValue.Add(tile.PickUp.Value);
                }
                else
                {
                    // -1 marks a tile with no pickup.
                    pickUpsValue.Add(-1);
                }
            }
        }
        private static Logger Logger = LogManager.GetLogger(typeof(ClientMapController));

        #region 临近列表
        /// <summary>
        /// 获取临近列表
        /// </summary>
        /// <param name="output"></param>
        /// <param name="position"></param>
        /// <param name="radius"></param>
        public void GetNearByTiles(HashSet<ClientTileController> output, Vector3 position, int radius)
        {
            // Fills output with the tiles within radius steps on both axes, a square of side 2 *
            // radius + 1 around the start tile cut off at the map edge, by walking neighbour links
            // ring by ring. The set is cleared first, so an off-map position leaves it empty, and
            // a radius of zero or less yields only the start tile.
            output.Clear();
            ClientTileController startTile = GetTileWithCoordinate(position);
            if (startTile == null)
            {
                return;
            }
            output.Add(startTile);
            if (radius == 0)
                return;
            // For ring i, each of the four directions walks i steps to the middle of one side; if
            // that walk leaves the map, the whole side lies off the map and is skipped.
            for (int i = 0; i <= radius; i++)
            {
                for (int dic = 1; dic <= 4; dic++)
                {
                    ClientTileController tile = startTile;
                    for (int rStep = 0; rStep < i; rStep++)
                    {
                        tile = GetDirectionTile(tile, dic);
                        if (tile == null) break;
                    }
                    if (tile == null) continue;
                    output.Add(tile);
                    int bigDic = dic;
                    // From the side's middle, walks i steps each way along the side: first toward
                    // direction dic + 1, then toward dic + 3, wrapping into 1 to 4. For dic 1
                    // (right) the turns are 2 (up) and 4 (down), covering the right side from row
                    // - i to row + i, corners included.
                    for (int s = 0; s < 2; s++)
                    {
                        if (s == 0)
                            bigDic++;
                        else
                            bigDic += 2;
                        bigDic %= 4;
                        if (bigDic == 0) bigDic = 4;
                        ClientTileController _tile = tile;
                        for (int rStep = 0; rStep < i; rStep++)
                        {
                            _tile = GetDirectionTile(_tile, bigDic);
                            // A walk stops at the first missing neighbour, which the constructor's
                            // links leave only at the map edge, so the rest of that walk would be
                            // off the map.
                            if (_tile == null) break;
                            output.Add(_tile);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取某一特定圆圈的路径块
        /// </summary>
        /// <param name="output"></param>
        /// <param name="centerTile"></param>
        /// <param name="circleNum"></param>
        public void GetSpecificCircleTiles(HashSet<ClientTileController> output, ClientTileController centerTile, int circleNum)
        {
            // Uses the same ring walk as GetNearByTiles for the single ring at distance circleNum,
            // the border of a square of side 2 * circleNum + 1 clipped by the map. centerTile must
            // not be null when circleNum is positive, and a negative circleNum yields just the
            // centre tile.
            output.Clear();
            if (circleNum == 0)
            {
                output.Add(centerTile);
                return;
            }
            for (int dic = 1; dic <= 4; dic++)
            {
                ClientTileController tile = centerTile;
                for (int rStep = 0; rStep < circleNum; rStep++)
                {
                    tile = GetDirectionTile(tile, dic);
                    if (tile == null) break;
                }
                if (tile == null) continue;
                output.Add(tile);
                int bigDic = dic;
                for (int s = 0; s < 2; s++)
                {
                    if (s == 0)
                        bigDic++;
                    else
                        bigDic += 2;
                    bigDic %= 4;
                    if (bigDic == 0) bigDic = 4;
                    ClientTileController _tile = tile;
                    for (int rStep = 0; rStep < circleNum; rStep++)
                    {
                        _tile = GetDirectionTile(_tile, bigDic);
                        if (_tile == null) break;
                        output.Add(_tile);
                    }
                }
            }
        }
        /// <summary>
        /// Directions 1 to 4 follow the neighbour links: 1 is right (+x, index + MapSize.y), 2 is
        /// up (+z, index + 1), 3 is left and 4 is down. Any other value returns null, and a null
        /// tile argument throws.
        /// </summary>
        private ClientTileController GetDirectionTile(ClientTileController tile, int direction)
        {
            switch (direction)
            {
                case 1: return tile.RightTile;
                case 2: return tile.UpTile;
                case 3: return tile.LeftTile;
                case 4: return tile.DownTile;
            }
            return null;
        }
        #endregion
    }
}
