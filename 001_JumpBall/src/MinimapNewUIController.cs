/*
 * Minimap UI singleton that places a marker for the local player on a 300-by-300 map, and does
 * nothing in RUSH mode. InitMyPlayer creates the marker off-screen. After that, Update moves it
 * each frame using the player's world x and z, shifted by half the configured map size and scaled
 * by oneRectLength.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MinimapNewUIController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; the Awake of another instance overwrites it.
    /// </summary>
    public static MinimapNewUIController Instance;
    public RectTransform parentMiniMapRect;
    public GameObject miniMapRectPrefab;
    private Image[,] minimapRectImages;
    private RectTransform[,] minimapRectTransforms;
    private List<Color> cachedColors;
    private Color defaultColor;
    private Color poisonColor;
    private float defaultAlpha = 0.5f;
    private RectTransform myPlayerRect;
    private float oneRectLength;
    float miniMapWidth = 300;
    float miniMapHeight = 300;
    private void Awake()
    {
        Instance = this;
        cachedColors = new List<Color>();
        defaultColor = Color.white;
        poisonColor = new Color(0.98f, 0.0f, 1.0f);
    }

    // Use this for initialization
    void Start()
    {
    }

    public void SetRectPoison(int x, int y)
    {
    }

    public void SetRectColor(int x, int y, Color color)
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (NetworkManager.Instance.GameMode == CartoonMenuController.MODE.RUSH)
        {
            return;
        }
        GameObject myPlayer = GameController.Instance.MyPlayer;
        // The player object and the marker must both exist, and the marker exists only after
        // InitMyPlayer.
        if (myPlayer != null && myPlayerRect != null)
        {
            SetPlayerPos(myPlayer.transform.position);
        }
    }

    private void SetPlayerPos(Vector3 pos)
    {
        Vector2 mapSize = ConfigManager.Instance.MapSize;
        Vector2 realPos = new Vector2(pos.x + mapSize.x / 2, pos.z + mapSize.y / 2);
        // The world origin is the map centre, so adding half the map size makes coordinates start
        // at 0. E.g. a 20x20 map, oneRectLength 15 and a player at x 0, z 0 give realPos (10, 10)
        // and an anchor of (150, -300 + 150 + 15) = (150, -135).
        myPlayerRect.anchoredPosition = new Vector2(realPos.x * oneRectLength, -miniMapHeight + realPos.y * oneRectLength + oneRectLength);
    }

    public void InitMyPlayer(Color color)
    {
        if (NetworkManager.Instance.GameMode == CartoonMenuController.MODE.RUSH)
        {
            return;
        }
        GameObject newRectGameObject = GameObject.Instantiate(miniMapRectPrefab, parentMiniMapRect.transform);
        Image myPlayerImage = newRectGameObject.GetComponent<Image>();
        RectTransform myPlayerTran = newRectGameObject.GetComponent<RectTransform>();
        newRectGameObject.name = "myPlayer";
        myPlayerImage.color = color;
        // The marker is two cells wide and two cells tall.
        myPlayerTran.sizeDelta = new Vector2(oneRectLength * 2, oneRectLength * 2);
        // Parked far outside the view until the first Update positions it.
        myPlayerTran.anchoredPosition = new Vector2(-100000, -100000);
        myPlayerRect = myPlayerTran;

    }

    public void InitMapSize(Vector2 mapSize)
    {
    }
}
