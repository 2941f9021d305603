/*
 * Builds the playing field: GenerateMap spawns one tile per grid cell, sizes and places each one,
 * and registers it with the MapController, then fits a hidden ground cube under the whole grid.
 * The positions it produces are what MapController's index math expects, so both must use the same
 * MapSize.
 */
using System;
using UnityEngine;

public class MapGenerator : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so reads during other components' Awake still see null.
    /// </summary>
    public static MapGenerator Instance = null;

    public Transform tilePrefab;
    public Transform pickUpsPrefab;
    public Vector2 MapSize;
    public Vector2 currentMapSize;
    public GameObject groundCube;

    //actually tiles container
    public MapController mMapController;
    [Range(0, 1)]
    public float outlinePercent;
    private Transform mWallTransform;
    private Transform mMapHolder;
    private static string BORDER_NAME = "Wall";
    public static string MAP_NAME = "GeneratedMap";
    /// <summary>
    /// Half a tile, moving positions from cell corners to cell centres.
    /// </summary>
    public static float TILE_INTERNAL = 0.5f;
    public static float TILE_HEIGHT_SCALE = 0.2f;
    public static float TILE_WIDTH = 1.0F;

    private void Awake()
    {
    }

    // Use this for initialization
    private void Start()
    {
        Instance = this;
    }

    public void GenerateMap(GameController gameController)
    {
        // Column-outer, row-inner order makes each tile's registration order equal to its grid
        // hash.
        for (int x = 0; x < MapSize.x; x++)
        {
            for (int y = 0; y < MapSize.y; y++)
            {
                // Centres the grid on the origin; with width 10, column 0 lands at -5 + 0.5 = -4.5
                // and column 9 at 4.5.
                Vector3 tilePos = new Vector3(-MapSize.x / 2 + TILE_INTERNAL + x, -0.05f, -MapSize.y / 2 + TILE_INTERNAL + y);
                Transform newTile = (Transform)Instantiate(tilePrefab);
                newTile.SetParent(GameController.Instance.RootPlaneTiles.transform);
                newTile.localPosition = tilePos;
                newTile.localScale = new Vector3(1, 1, 1) * (1 - outlinePercent);
                newTile.localRotation = Quaternion.Euler(90, 0, 0);
                TileController tileController = newTile.gameObject.GetComponent<TileController>();
                tileController.setupPickUps(pickUpsPrefab);
                mMapController.addTile(gameController, tilePos, tileController, x, y);
            }
        }

        groundCube = GameController.Instance.GroundCube;
        groundCube.name = "GroundCube";
        groundCube.layer = 14;
        groundCube.transform.SetParent(GameController.Instance.RootPlaneTiles.transform);
        groundCube.transform.localPosition = new Vector3(0, -5000.4f, 0);
        // A cube this tall placed at -5000.4 spans from -10000.9 up to 0.1, covering the map's
        // footprint from far below to just above the tiles.
        groundCube.transform.localScale = new Vector3(MapSize.x, 10001f, MapSize.y);
        groundCube.transform.localRotation = Quaternion.identity;
        Renderer renderer = groundCube.GetComponent<Renderer>();
        // The cube stays invisible; only its collider and layer remain in use.
        renderer.enabled = false;
        GameController.Instance.groundPreload.SetActive(false);
    }

    private void initMapHolder()
    {
    }
}
