/*
 * Keeps the registry of spawned map tiles and answers grid questions about them: which tiles lie
 * in a shape around a jump point, which tile a world position falls on, and who owns or colours
 * each tile. Tiles are registered one by one through addTile and indexed by a hash equal to column
 * * MapSize.y + row, which GetTileIndexByPos and GetPosByTileIndex convert to and from world X/Z
 * positions. The shape queries walk hashes outward from the jump tile, filter each one through
 * isNeedAdd, and collect matches through doAddTile, which also stamps a rotate axis on each tile.
 * The hash math mixes this component's MapSize with the generator's MapSize, so both must hold the
 * same size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapController : MonoBehaviour
{
    /// <summary>
    /// Set by Start only when still null, so the first instance to start keeps the slot.
    /// </summary>
    public static MapController Instance = null;

	private GameController mGameController;
	/// <summary>
	/// The four collections below are filled together by addTile and emptied together by
	/// DeleteAllTiles, so they stay in step.
	/// </summary>
	private List<Vector3> mTilesCoordinates = new List<Vector3>();
	private List<TileController> mTiles = new List<TileController>();
	/// <summary>
	/// Filled in the same order as mTiles; GetTileControllerWithIndex reads it by insertion
	/// position.
	/// </summary>
	private List<TileController> mTileControllers = new List<TileController>();

	/// <summary>
	/// Keyed by the tile's (x, z) world position; Dictionary.Add throws if the same position is
	/// registered twice.
	/// </summary>
	private Dictionary<Vector2, TileController> mTilesDictionary = new Dictionary<Vector2,TileController>();
	/// <summary>
	/// Keyed by the grid hash; every lookup in the shape queries and getFalledTileWithCoordinate
	/// goes through this map.
	/// </summary>
	private Dictionary<int, TileController> mTilesHashDictionary = new Dictionary<int, TileController>();

    /// <summary>
    /// Grid width (x) and depth (y) used by every index conversion here; e.g. 10 x 8 gives hashes 0
    /// to 79.
    /// </summary>
    public Vector2 MapSize; 
    
    // Use this for initialization
    private void Start()
    {
        if(Instance == null)
        {
            Instance = this;
        }
    }

	/// <summary>
	/// Prefixes the vector's string form with "pickUpKey/" to build the key stored on the tile.
	/// </summary>
	private string vectorStrToRealKey(string vectorStr)
	{
		return string.Format("pickUpKey/{0}", vectorStr);
	}

    /// <summary>
    /// Destroys every tile GameObject and clears all registries; mGameController is kept, so a
    /// later addTile does not replace it.
    /// </summary>
    public void DeleteAllTiles()
    { 
        //delete all tiles
		foreach (TileController tmpTile in mTiles)
		{
			Destroy(tmpTile.gameObject);
		}

        //reinit params
		mTilesCoordinates.Clear();
		mTiles.Clear();
		mTileControllers.Clear();
		mTilesDictionary.Clear();
		mTilesHashDictionary.Clear();
    }

    /// <summary>
    /// Registers one tile under its position and its grid hash; registering a position twice
    /// without DeleteAllTiles throws from Dictionary.Add.
    /// </summary>
    public void addTile(GameController gameController, Vector3 v, TileController tileController, int x, int y)
    {
		// Only the first non-null controller passed in is kept.
		if (mGameController == null )
		{
			mGameController = gameController;
		}
        mTilesCoordinates.Add(v);
        mTiles.Add(tileController);
        mTileControllers.Add(tileController);
        tileController.indexVector = new Vector2(v.x, v.z);
		tileController.indexVectorStr = vectorStrToRealKey(tileController.indexVector.ToString());
		mTilesDictionary.Add(tileController.indexVector, tileController);

		// The hash key comes from the rounded world position, not from the x and y arguments.
		mTilesHashDictionary.Add(GetTileIndexByPos(v), tileController);
    }

	public enum CLIP_SHAPE
	{
		TEN_WORD_SHAPE,
		X_WORD_SHAPE,
		RECT_SHAPE
	}

	/// <summary>
	/// Returns the tiles chosen by the private walk, asking it for TileController entries and
	/// casting each back.
	/// </summary>
	public List<TileController> getUpdateCoordinates(Vector3 jumpPos, Vector4 updateTilesNum, CLIP_SHAPE shape)
	{
        List<TileController> tmpList = new List<TileController>();
        ArrayList vList = getUpdateCoordinates(jumpPos, updateTilesNum, shape, true);

        for (int i = 0;i< vList.Count; i++)
        {
            tmpList.Add(vList[i] as TileController);
        }
        return tmpList;
    }

    /// <summary>
    /// Same walk as getUpdateCoordinates but returns the snapped centre positions of the chosen
    /// tiles instead of the tiles.
    /// </summary>
    public List<Vector3> GetNeedRotateTilesList(Vector3 jumpPos, Vector4 updateTilesNum, CLIP_SHAPE shape)
    {
        List<Vector3> tmpList = new List<Vector3>();
        ArrayList vList = getUpdateCoordinates(jumpPos, updateTilesNum, shape, false);

        for (int i = 0;i< vList.Count; i++)
        {
            tmpList.Add((Vector3)vList[i]);
        }
        return tmpList;
    }

    /// <summary>
    /// Uses strict inner bounds, so with a map width of 10 an x of exactly 5 or -5 counts as
    /// outside while tile centres from -4.5 to 4.5 are inside.
    /// </summary>
    public bool isTilePosOutsideMap(Vector3 pos)
    {
        float mapWidthHalf = GameController.Instance.MapGenerator.MapSize.x / 2;
        float mapHightHalf = GameController.Instance.MapGenerator.MapSize.y / 2;
        if (pos.x <= -mapWidthHalf ||
            pos.x >= mapWidthHalf ||
            pos.z <= -mapHightHalf ||
            pos.z >= mapHightHalf)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Walks outward from the jump tile in four passes, adding tiles for the chosen shape: TEN_WORD
    /// takes straight lines, X_WORD takes diagonals and RECT_SHAPE takes both plus the tiles
    /// between them. The result holds either TileControllers or Vector3 positions, picked by the
    /// flag, without duplicates; each pass may overwrite the rotate axis of tiles already set by an
    /// earlier pass.
    /// </summary>
    private ArrayList getUpdateCoordinates(Vector3 jumpPos, Vector4 updateTilesNum, CLIP_SHAPE shape, bool returnGameObjectType)
    {
        // The four components are step counts: x up, y right, z down, w left, each driving the
        // length of one pass.
        int upTiles = (int)updateTilesNum.x;
        int rightTiles = (int)updateTilesNum.y;
        int downTiles = (int)updateTilesNum.z;
        int leftTiles = (int)updateTilesNum.w;

        ArrayList resultList = new ArrayList();
        Vector2 indexVector = new Vector2();

        int mapSizeY = (int)GameController.Instance.MapGenerator.MapSize.y;
        int mapSizeX = (int)GameController.Instance.MapGenerator.MapSize.x;

        // Snapping through the hash clamps the jump point onto the grid; e.g. with an 8-deep map,
        // column 3 row 5 gives hash 29.
        int jumpPosHash = GetTileIndexByPos(jumpPos);
		Vector3 jumpPos_new = GetPosByTileIndex(jumpPosHash); 
		indexVector.x = jumpPos_new.x;
		indexVector.y = jumpPos_new.z;

        // Bounding box used only by the RECT_SHAPE fill tiles: x and y bound the column (hash /
        // mapSizeY), z and w bound the row (hash % mapSizeY).
        Vector4 limit = new Vector4(Mathf.Max(jumpPosHash / mapSizeY - upTiles, 0),
                                    Mathf.Min(jumpPosHash / mapSizeY + rightTiles, mapSizeX),
                                    Mathf.Max(jumpPosHash % mapSizeY - leftTiles, 0),
                                    Mathf.Min(jumpPosHash % mapSizeY + downTiles, mapSizeY));
        
        // Once a line hits a blocked tile these flags stay set, so every later step on that line
        // is skipped.
        bool isRightHit = false, isLeftHit = false ;
        //add tiles in right-up direction(+x, +y),move from down to up.
        for (int i = 0; i <= leftTiles; i++)
        {
            Vector3 rotateAxis = new Vector3();
            int tmpHash = -1;
            bool needAdd = false;

            switch (shape)
            {
                case CLIP_SHAPE.X_WORD_SHAPE:
                    rotateAxis.x = 1;
                    rotateAxis.y = -1;
                    // Adding mapSizeY + 1 moves one column and one row at a time; isNeedAdd case 1
                    // rejects hashes that wrapped past the map edge into another column.
                    tmpHash = jumpPosHash + i * (mapSizeY + 1);
                    needAdd = isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 1);
                    break;
                case CLIP_SHAPE.RECT_SHAPE:
                    tmpHash = jumpPosHash + i * (mapSizeY + 1);
                    // The diagonal line and the straight line each have their own flag, so
                    // blocking one does not stop the other.
                    isRightHit |= isTileBlocked(tmpHash);
                    if (!isRightHit)
                    {
                        rotateAxis.x = 1;
                        rotateAxis.y = -1;
                        doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 1), tmpHash, rotateAxis, returnGameObjectType, resultList);
                    }

                    // The diagonal step set both x and y, so the axis is reset before the straight
                    // line, which sets only x.
                    rotateAxis = Vector3.zero;
                    tmpHash = jumpPosHash - i;
                    isLeftHit |= isTileBlocked(tmpHash);
                    if (!isLeftHit)
                    {
                        rotateAxis.x = -1;
                        doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 2), tmpHash, rotateAxis, returnGameObjectType, resultList);
                    }

                    // Fills the tiles between the two lines at distance i: j columns on each side
                    // of the straight tile, kept inside limit by isNeedAdd case 9.
                    for (int j = 1; j < i; j++ )
                    {
                        rotateAxis.x = -1;
                        int diagonalHash = tmpHash + mapSizeY * j;
                        doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 9, limit), diagonalHash, rotateAxis, returnGameObjectType, resultList);
                        diagonalHash = tmpHash - mapSizeY * j;
                        doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 9, limit), diagonalHash, rotateAxis, returnGameObjectType, resultList);
                    }
                    break;
                case CLIP_SHAPE.TEN_WORD_SHAPE:
                default:
                    rotateAxis.x = -1;
                    tmpHash = jumpPosHash - i;
                    // Case 2 accepts only hashes in the jump column, so stepping down past row 0
                    // into the previous column is rejected.
                    needAdd = isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 2);
                    break;
            }
            // For the non-rect shapes a blocked tile ends the pass before it is added, while a
            // stopped tile is added first and then ends the pass.
            if (shape != CLIP_SHAPE.RECT_SHAPE && isTileBlocked(tmpHash))
                break;

            doAddTile(needAdd, tmpHash, rotateAxis, returnGameObjectType, resultList);

            if (shape != CLIP_SHAPE.RECT_SHAPE && isTileStoped(tmpHash))
                break;
        }

        isRightHit = false;
        isLeftHit = false; 
        //add tiles in right-down direction(+x, -y),move from left to right.
        for (int i = 0; i <= downTiles; i++)
        {
            Vector3 rotateAxis = new Vector3();
            int tmpHash = -1;
            bool needAdd = false;

            switch (shape)
            {
                case CLIP_SHAPE.X_WORD_SHAPE:
                    rotateAxis.x = 1;
                    rotateAxis.y = 1;
                    // Adding 1 - mapSizeY moves one column back and one row up per step.
                    tmpHash = jumpPosHash + i * (1 - mapSizeY);
                    needAdd = isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 3);
                    break;
                case CLIP_SHAPE.RECT_SHAPE:
                    tmpHash = jumpPosHash + i * (1 - mapSizeY);
                    isRightHit |= isTileBlocked(tmpHash);
                    if(!isRightHit)
                    {
                        rotateAxis.x = 1;
                        rotateAxis.y = 1;
                        doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 3), tmpHash, rotateAxis, returnGameObjectType, resultList);
                    }

                    rotateAxis = Vector3.zero;
                    tmpHash = jumpPosHash + i;
                    isLeftHit |= isTileBlocked(tmpHash);
                    if(!isLeftHit)
                    {
                        rotateAxis.x = 1;
                        doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 4), tmpHash, rotateAxis, returnGameObjectType, resultList);
                    }

                    for (int j = 1; j < i; j++ )
                    {
                        rotateAxis.x = 1;
                        int diagonalHash = tmpHash + mapSizeY * j;
                        doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 10, limit), diagonalHash, rotateAxis, returnGameObjectType, resultList);
                        diagonalHash = tmpHash - mapSizeY * j;
                        doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 10, limit), diagonalHash, rotateAxis, returnGameObjectType, resultList);
                    }
                    break;
                case CLIP_SHAPE.TEN_WORD_SHAPE:
                default:
                    rotateAxis.x = 1;
                    tmpHash = jumpPosHash + i;
                    needAdd = isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 4);
                    break;
            }
            if (shape != CLIP_SHAPE.RECT_SHAPE && isTileBlocked(tmpHash))
                break;

            doAddTile(needAdd, tmpHash, rotateAxis, returnGameObjectType, resultList);

            if (shape != CLIP_SHAPE.RECT_SHAPE && isTileStoped(tmpHash))
                break;
        }

        isRightHit = false;
        isLeftHit = false;
        //add tiles in left-down direction(-x, -y),move from up to down.
        for (int i = 0; i <= upTiles; i++)
        {
            Vector3 rotateAxis = new Vector3();
            int tmpHash = -1;
            bool needAdd = false;

            switch (shape)
            {
                case CLIP_SHAPE.X_WORD_SHAPE:
                    rotateAxis.x = -1;
                    rotateAxis.y = 1;
                    // Subtracting 1 + mapSizeY moves one column back and one row down per step.
                    tmpHash = jumpPosHash - i * (1 + mapSizeY);
                    needAdd = isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 5);
                    break;
                case CLIP_SHAPE.RECT_SHAPE:
                    tmpHash = jumpPosHash - i * (1 + mapSizeY);
                    isRightHit |= isTileBlocked(tmpHash);
                    if (!isRightHit)
                    {
                        rotateAxis.x = -1;
                        rotateAxis.y = 1;
                        doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 5), tmpHash, rotateAxis, returnGameObjectType, resultList);
                    }

                    rotateAxis = Vector3.zero;
                    // Whole-column steps keep the row fixed; case 6 checks the row is unchanged.
                    tmpHash = jumpPosHash - i * mapSizeY;
                    isLeftHit |= isTileBlocked(tmpHash);
                    if (!isLeftHit)
                    {
                        rotateAxis.y = 1;
                        doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 6), tmpHash, rotateAxis, returnGameObjectType, resultList);
                    }

                    for (int j = 1; j < i; j++ )
                    {
                        rotateAxis.y = 1;
                        int diagonalHash = tmpHash + j;
                        doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 11, limit), diagonalHash, rotateAxis, returnGameObjectType, resultList);
                        diagonalHash = tmpHash - j;
                        doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 11, limit), diagonalHash, rotateAxis, returnGameObjectType, resultList);
                    }
                    break;
                case CLIP_SHAPE.TEN_WORD_SHAPE:
                default:
                    rotateAxis.y = 1;
                    tmpHash = jumpPosHash - i * mapSizeY;
                    needAdd = isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 6);
                    break;
            }
            if (shape != CLIP_SHAPE.RECT_SHAPE && isTileBlocked(tmpHash))
                break;

            doAddTile(needAdd, tmpHash, rotateAxis, returnGameObjectType, resultList);

            if (shape != CLIP_SHAPE.RECT_SHAPE && isTileStoped(tmpHash))
                break;
        }

        isRightHit = false;
        isLeftHit = false;
        //add tiles in left-up direction(+x, -y),move from right to left.
        for (int i = 0; i <= rightTiles; i++)
        {
            Vector3 rotateAxis = new Vector3();
            int tmpHash = -1;
            bool needAdd = false;

            switch (shape)
            {
                case CLIP_SHAPE.X_WORD_SHAPE:
                    rotateAxis.x = -1;
                    rotateAxis.y = -1;
                    // Subtracting 1 - mapSizeY moves one column forward and one row down per step.
                    tmpHash = jumpPosHash - i * (1 - mapSizeY);
                    needAdd = isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 7);
                    break;
                case CLIP_SHAPE.RECT_SHAPE:
                    tmpHash = jumpPosHash - i * (1 - mapSizeY);
                    isRightHit |= isTileBlocked(tmpHash);
                    if (!isRightHit)
                    {
                        rotateAxis.x = -1;
                        rotateAxis.y = -1;
                        doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 7), tmpHash, rotateAxis, returnGameObjectType, resultList);
                    }

                    rotateAxis = Vector3.zero;
                    tmpHash = jumpPosHash + i * mapSizeY;
                    isLeftHit |= isTileBlocked(tmpHash);
                    if (!isLeftHit)
                    {
                        rotateAxis.y = -1;
                        doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 8), tmpHash, rotateAxis, returnGameObjectType, resultList);
                    }

                    for (int j = 1; j <  i; j++)
                    {
                        rotateAxis.y = -1;
                        int diagonalHash = tmpHash + j;
                        doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 12, limit), diagonalHash, rotateAxis, returnGameObjectType, resultList);
                        diagonalHash = tmpHash - j;
                        doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 12, limit), diagonalHash, rotateAxis, returnGameObjectType, resultList);
                    }
                    break;
                case CLIP_SHAPE.TEN_WORD_SHAPE:
                default:
                    rotateAxis.y = -1;
                    tmpHash = jumpPosHash + i * mapSizeY;
                    needAdd = isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 8);
                    break;
            }
            if (shape != CLIP_SHAPE.RECT_SHAPE && isTileBlocked(tmpHash))
                break;

            doAddTile(needAdd, tmpHash, rotateAxis, returnGameObjectType, resultList);

            if (shape != CLIP_SHAPE.RECT_SHAPE && isTileStoped(tmpHash))
                break;
        }
        // Negative or out-of-map hashes never reach the list because doAddTile only adds keys
        // found in mTilesHashDictionary.
        return resultList;
    }

    private bool isTileBlocked(int tmpHash)
    {
        return false;
    }

    private bool isTileStoped(int tmpHash)
    {
        return false;
    }

    /// <summary>
    /// DoAdd
    /// </summary>
    /// <param name="rotateAxis">Joystick rockers moving direction</param>
    private void doAddTile(bool needAdd, int tmpHash, Vector3 rotateAxis, bool returnGameObjectType, ArrayList result)
    {
        // Unknown hashes, including negative ones produced at the map edge, are skipped here.
        if (needAdd && mTilesHashDictionary.ContainsKey(tmpHash))
        {
            TileController tmpTile = mTilesHashDictionary[tmpHash];
            // A zero axis leaves the tile's current axis unchanged, which is how getNearbyTiles
            // collects tiles without touching their rotation.
            if (rotateAxis != Vector3.zero)
            {
                (tmpTile as TileController).setRotateAxis(rotateAxis);
            }
            // ArrayList.Contains compares by Equals, so a tile or position reached by two passes
            // is listed once.
            if (returnGameObjectType && !result.Contains(tmpTile))
            {
                result.Add(tmpTile);
            }
            else if (!returnGameObjectType)
            {
                Vector3 pos = GetPosByTileIndex(tmpHash);
                if (!result.Contains(pos))
                {
                    result.Add(pos);
                }
            }
        }
    }

    /// <summary>
    /// Reverses the hash: row = index % depth, column = index / depth, shifted so the grid is
    /// centred on the origin; e.g. 10 x 8 map, index 29 gives column 3, row 5, position (-1.5, 0,
    /// 1.5).
    /// </summary>
    public Vector3 GetPosByTileIndex(int index)
    {
        float mapWidthHalf = -(MapSize.x - 1) / 2;
        float mapHightHalf = -(MapSize.y - 1) / 2;
        int yIndex = index % (int)MapSize.y;
        int xIndex = index / (int)MapSize.y;
        return new Vector3(mapWidthHalf + xIndex, 0, mapHightHalf + yIndex);
    }

    /// <summary>
    /// Rounds to the nearest tile centre and clamps to the grid, so any position, even far off the
    /// map, maps to an edge tile.
    /// </summary>
    public void getTileXYByPos(Vector3 pos, out int xIndex, out int yIndex)
    {
        float mapWidthHalf = -(MapSize.x - 1) / 2;
        float mapHightHalf = -(MapSize.y - 1) / 2;
        xIndex = Mathf.RoundToInt(pos.x - mapWidthHalf);
        if (xIndex < 0)
        {
            xIndex = 0;
        }
        if (xIndex >= MapSize.x)
        {
            xIndex = (int)MapSize.x - 1;
        }

        yIndex = Mathf.RoundToInt(pos.z - mapHightHalf);
        if (yIndex < 0)
        {
            yIndex = 0;
        }
        if (yIndex >= MapSize.y)
        {
            yIndex = (int)MapSize.y - 1;
        }
    }

    /// <summary>
    /// For the straight and diagonal checks (cases 1 to 8) the limit box is not read, so a zero
    /// vector is passed.
    /// </summary>
    private bool isNeedAdd(int jumpPosHash, int tmpHash, int mapSizeY, int dic)
    {
        return isNeedAdd(jumpPosHash, tmpHash, mapSizeY, dic, Vector4.zero);
    }

    /// <summary>
    /// Decides whether tmpHash belongs in the current walk direction. Cases 1, 3, 5 and 7 accept
    /// the jump tile or a tile strictly inside one diagonal quadrant, which rejects hashes that
    /// wrapped across a map edge. Cases 2/4 require the same column and 6/8 the same row. Cases 9
    /// to 12 check the tiles between tmpHash and the nearer diagonal with isTileBlocked and then
    /// require tmpHash to lie inside limit; any other value returns false.
    /// </summary>
    private bool isNeedAdd(int jumpPosHash, int tmpHash, int mapSizeY, int dic, Vector4 limit)
    {
        bool result = false;
        switch (dic)
        {
            case 1:
                result = ((tmpHash == jumpPosHash) ||
                    ((tmpHash / mapSizeY > jumpPosHash / mapSizeY) && (tmpHash % mapSizeY > jumpPosHash % mapSizeY)));
                break;
            case 2:
            case 4:
                result = ((jumpPosHash / mapSizeY) == (tmpHash / mapSizeY));
                break;
            case 3:
                result = ((tmpHash == jumpPosHash) ||
                    ((tmpHash / mapSizeY < jumpPosHash / mapSizeY) && (tmpHash % mapSizeY > jumpPosHash % mapSizeY)));
                break;
            case 5:
                result = ((tmpHash == jumpPosHash) ||
                    ((tmpHash / mapSizeY < jumpPosHash / mapSizeY) && (tmpHash % mapSizeY < jumpPosHash % mapSizeY)));
                break;
            case 6:
            case 8:
                result = ((jumpPosHash % mapSizeY) == (tmpHash % mapSizeY));
                break;
            case 7:
                result = ((tmpHash == jumpPosHash) ||
                    ((tmpHash / mapSizeY > jumpPosHash / mapSizeY) && (tmpHash % mapSizeY < jumpPosHash % mapSizeY)));
                break;
            case 9:
                result = true;
                // The count is the row gap minus the column gap; e.g. depth 8, jump 29, tmpHash 34
                // gives 5 - 2 - 1 - 1 = 1, so hashes 35 and 34 are checked. A count below zero
                // skips the loop and leaves result true.
                for (int hash = jumpPosHash % mapSizeY - tmpHash % mapSizeY - Mathf.Abs(jumpPosHash / mapSizeY - tmpHash / mapSizeY) - 1; hash >= 0; hash-- )
                {
                    result = !isTileBlocked(tmpHash + hash);
                    if(!result)
                    {
                        break;
                    }
                }
                // The limit test is applied after the path test, so a fill tile outside the box is
                // dropped even if its path is open.
                result &= tmpHash / mapSizeY >= limit.x && tmpHash / mapSizeY <= limit.y && tmpHash % mapSizeY >= limit.z && tmpHash % mapSizeY <= limit.w;
                break;
            case 10:
                result = true;
                for (int hash = Mathf.Abs(tmpHash % mapSizeY - jumpPosHash % mapSizeY) - Mathf.Abs(jumpPosHash / mapSizeY - tmpHash / mapSizeY) - 1; hash >= 0; hash-- )
                {
                    result = !isTileBlocked(tmpHash - hash);
                    if(!result)
                    {
                        break;
                    }
                }
                result &= tmpHash / mapSizeY >= limit.x && tmpHash / mapSizeY <= limit.y && tmpHash % mapSizeY >= limit.z && tmpHash % mapSizeY <= limit.w;
                break;
            case 11:
                result = true;
                // Checks whole-column steps from tmpHash back toward the jump column, as many as
                // the column gap exceeds the row gap.
                for (int hash = 0; hash < Mathf.Abs(tmpHash / mapSizeY - jumpPosHash / mapSizeY) - Mathf.Abs(tmpHash % mapSizeY - jumpPosHash % mapSizeY); hash++)
                {
                    result = !isTileBlocked(tmpHash - hash * mapSizeY);
                    if(!result)
                    {
                        break;
                    }
                }
                result &= tmpHash / mapSizeY >= limit.x && tmpHash / mapSizeY <= limit.y && tmpHash % mapSizeY >= limit.z && tmpHash % mapSizeY <= limit.w;
                break;
            case 12:
                result = true;
                for (int hash = Mathf.Abs(jumpPosHash / mapSizeY - tmpHash / mapSizeY) - Mathf.Abs(jumpPosHash % mapSizeY - tmpHash % mapSizeY) - 1; hash >= 0; hash--)
                {
                    result = !isTileBlocked(tmpHash + hash * mapSizeY);
                    if(!result)
                    {
                        break;
                    }
                }
                result &= tmpHash / mapSizeY >= limit.x && tmpHash / mapSizeY <= limit.y && tmpHash % mapSizeY >= limit.z && tmpHash % mapSizeY <= limit.w;
                break;
            default:
                break;
        }
        return result;
    }

    /// <summary>
    /// Collects every tile within length steps in both directions, a filled square around the
    /// snapped jump tile. For each ring i it adds the four diagonal corners, the edge tiles between
    /// them from each corner, and the four straight-line tiles, using the quadrant and line checks
    /// to drop hashes that wrapped across map edges. Rotate axes are left untouched.
    /// </summary>
    public List<TileController> getNearbyTiles(Vector3 jumpPos, int length)
    {
        int jumpPosHash = GetTileIndexByPos(getTilePosition(jumpPos));
        int mapSizeY = (int)GameController.Instance.MapGenerator.MapSize.y;
        ArrayList resultList = new ArrayList();

        for (int i = 0; i <= length; i++)
        {
            int tmpHash = -1;

            //add tiles in right-up direction(+x, +y),move from down to up.
            tmpHash = jumpPosHash + i * (mapSizeY + 1);
            
            doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 1), tmpHash, Vector3.zero, true, resultList);

            // j runs 1 to i - 1, covering the ring's edge tiles between the corner and the
            // straight lines, which are added separately below.
            for (int j = 1; j < i; j++)
            {
                int diagonalHash = tmpHash - j;
                doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 1), diagonalHash, Vector3.zero, true, resultList);
                diagonalHash = tmpHash - j * mapSizeY;
                doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 1), diagonalHash, Vector3.zero, true, resultList);
            }
            //add tiles in right-down direction(+x, -y),move from left to right.
            tmpHash = jumpPosHash + i * (1 - mapSizeY);
            doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 3), tmpHash, Vector3.zero, true, resultList);

            for (int j = 1; j < i; j++)
            {
                int diagonalHash = tmpHash - j;
                doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 3), diagonalHash, Vector3.zero, true, resultList);
                diagonalHash = tmpHash + j * mapSizeY;
                doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 3), diagonalHash, Vector3.zero, true, resultList);
            }

            //add tiles in left-down direction(-x, -y),move from up to down.
            tmpHash = jumpPosHash - i * (1 + mapSizeY);
            doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 5), tmpHash, Vector3.zero, true, resultList);

            for (int j = 1; j < i; j++)
            {
                int diagonalHash = tmpHash + j;
                doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 5), diagonalHash, Vector3.zero, true, resultList);
                diagonalHash = tmpHash + j * mapSizeY;
                doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 5), diagonalHash, Vector3.zero, true, resultList);
            }

            //add tiles in left-up direction(+x, -y),move from right to left.
            tmpHash = jumpPosHash - i * (1 - mapSizeY);
            doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 7), tmpHash, Vector3.zero, true, resultList);

            for (int j = 1; j < i; j++)
            {
                int diagonalHash = tmpHash + j;
                doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 7), diagonalHash, Vector3.zero, true, resultList);
                diagonalHash = tmpHash - j * mapSizeY;
                doAddTile(isNeedAdd(jumpPosHash, diagonalHash, mapSizeY, 7), diagonalHash, Vector3.zero, true, resultList);
            }

            // The four straight lines are added last; at i = 0 each of them is the jump tile
            // itself, which the duplicate check in doAddTile lists once.
            tmpHash = jumpPosHash - i;
            doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 2), tmpHash, Vector3.zero, true, resultList);

            tmpHash = jumpPosHash + i;
            doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 4), tmpHash, Vector3.zero, true, resultList);

            tmpHash = jumpPosHash - i * mapSizeY;
            doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 6), tmpHash, Vector3.zero, true, resultList);

            tmpHash = jumpPosHash + i * mapSizeY;
            doAddTile(isNeedAdd(jumpPosHash, tmpHash, mapSizeY, 8), tmpHash, Vector3.zero, true, resultList);            
        }
        List<TileController> result = new List<TileController>();
        for (int i = 0; i < resultList.Count; i++ )
        {
            result.Add(resultList[i] as TileController);
        }
        return result;
    }
	
	/// <summary>
	/// The indexer throws KeyNotFoundException when the hash has no registered tile, e.g. before
	/// the map is generated or after DeleteAllTiles; clamping makes every position hit some hash.
	/// </summary>
	public TileController getFalledTileWithCoordinate(Vector3 fallPos)
	{
		return mTilesHashDictionary[GetTileIndexByPos(fallPos)];
	}	

	/// <summary>
	/// Returns the bounding box of the tiles' local positions as (min x, max x, min z, max z); an
	/// empty list gives all zeros.
	/// </summary>
	public Vector4 getClipTilesRange(List<TileController> clipTiles)
	{
		Vector4 pos = new Vector4();
		// Seeding from the first tile keeps a zero starting value from becoming a false minimum or
		// maximum.
		if(clipTiles.Count > 0 )
		{
			pos.x = clipTiles[0].transform.localPosition.x;
			pos.y = clipTiles[0].transform.localPosition.x;
			pos.z = clipTiles[0].transform.localPosition.z;
			pos.w = clipTiles[0].transform.localPosition.z;
		}

		for (int i = 0; i < clipTiles.Count; i++ )
		{
			TileController tmpTile = clipTiles[i];
			Transform tmpTrans = tmpTile.transform;
			pos.x = Mathf.Min(pos.x, tmpTrans.localPosition.x);
			pos.y = Mathf.Max(pos.y, tmpTrans.localPosition.x);
			pos.z = Mathf.Min(pos.z, tmpTrans.localPosition.z);
			pos.w = Mathf.Max(pos.w, tmpTrans.localPosition.z);
		}
		
		return pos;
	}
    
    /// <summary>
    /// Frees every tile owned by the killed player and paints it back to the default colour.
    /// </summary>
    public void CleanColorTile(ParticipantBase beKilledParticipant)
    {
        for (int i = 0; i < mTiles.Count; i++ )
        {
            TileController tmpTile = mTiles[i] as TileController;
            if (tmpTile.OwnerPlayerId == beKilledParticipant.PlayerId)
            {
                tmpTile.OwnerPlayerId = 0;
                tmpTile.setTileColor(TileController.DefaultColor);
            }
        }
    }

    //Function: ChangeColorTile
    //Description: Called when a player kills another player, the killed player's tiles are handed to the killer and set to its color.
    //Paramaters: player that was killed, player that killed it.
    //Returns: Nothing.
    public void ChangeColorTile(ParticipantBase beKilledPb, ParticipantBase killerPb)
    {
        
        for (int i = 0; i < mTiles.Count; i++ )
        {
            TileController tmpTile = mTiles[i] as TileController;
            if (tmpTile.OwnerPlayerId == beKilledPb.PlayerId)
            {
                tmpTile.OwnerPlayerId = killerPb.PlayerId;
                tmpTile.setTileColor(killerPb.MyColor);
            }
        }
    }

    public Vector3 getTilePosition(Vector3 anyPos)
    {
        return GetPosByTileIndex(GetTileIndexByPos(anyPos));
    }

	public int GetTileIndexByPos(Vector3 pos)
    {
		int xIndex, yIndex;
		getTileXYByPos(pos, out xIndex, out yIndex);
        // Column-major hash: with depth 8, column 3 row 5 gives 3 * 8 + 5 = 29.
        return xIndex * (int)MapSize.y + yIndex;
    }
	
	public List<TileController> getTiles()
	{
		return mTiles;
	}

    /// <summary>
    /// Unlike CleanColorTile, this clears ownership only and leaves each tile's colour as it is.
    /// </summary>
    public void SetPlayersTilesOwnerToNoOne(ParticipantBase player)
    {
        for (int i = 0; i < mTiles.Count; i++)
        {
			TileController tmpTile = mTiles[i] as TileController;
            if (tmpTile.OwnerPlayerId == player.PlayerId)
            {
				tmpTile.OwnerPlayerId = 0;
            }
        }
    }

	/// <summary>
	/// Index is the insertion order; with the generator's column-then-row loop it equals the grid
	/// hash.
	/// </summary>
	public TileController GetTileControllerWithIndex(int index)
	{
		return mTileControllers[index];
	}
	
	public bool isTileContainsBox(Vector3 pos)
	{
		TileController tmpTile = getFalledTileWithCoordinate(pos);
		// Throws like getFalledTileWithCoordinate when the position maps to an unregistered hash;
		// the null check only covers a null stored entry.
		return tmpTile != null && tmpTile.containBox;
	}

    /// <summary>
    /// Share of all tiles whose Color matches, e.g. 20 of 80 gives 0.25; an empty map returns 0
    /// instead of dividing by zero.
    /// </summary>
    public float getTerritoryProportion(byte playerColor)
    {
        List<TileController> tmpTiles = getTiles();
        if (tmpTiles == null || tmpTiles.Count == 0)
        {
            return .0f;
        }
        return (float)getMyTilesCount(playerColor) / tmpTiles.Count;
    }

    /// <summary>
    /// Counts by the tile's Color byte, not by OwnerPlayerId.
    /// </summary>
    public int getMyTilesCount(byte playerColor)
    {             
        List<TileController> tmpTiles = getTiles();
        if (tmpTiles == null)
        {
            return 0;
        }
        int tilesCount = 0;
        for(int i = 0; i < tmpTiles.Count; i ++)
        {
            var preTile = tmpTiles[i] as TileController;
            if (preTile.Color == playerColor)
            {
                tilesCount += 1;
            }
        }
        return tilesCount;
    }
}
