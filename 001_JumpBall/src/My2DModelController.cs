/*
 * Shows the menu preview of the selected ball skin and tile, read from PlayerPrefs. updateUI runs
 * at Start: it looks up the ball skin through SkinDao and picks a sprite by the skin's
 * color-change type, using the colour index from GetSelectedColor. Outside one excluded scene,
 * skins 101 and 102 show animation objects instead of a sprite. The tile is drawn from the
 * selected colour plus an optional pattern overlay. PlayBallAudio plays the menu jump sound unless
 * the menu has moved out or an ad is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class My2DModelController : MonoBehaviour
{
    public Image tileImage;
    public Image tilePattern;
    public Image ballImage;
    public string color;
    public string ball;
    public string tile;
    public Image eyeWhiteImage;
    public Image eyeAnimationImage;
    public GameObject defaultAnimation;
    public GameObject lionAnimation;
    public GameObject dogAnimation;

    private bool mIsAdShowing = false;
    public bool IsAdShowing
    {
        get
        {
            return this.mIsAdShowing;
        }
        set
        {
            this.mIsAdShowing = value;
        }
    }

    // Use this for initialization
    void Start()
    {
        this.updateUI();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void updateUI()
    {
        updateBall();
        updateTile();
    }

    private void updateBall()
    {
        // Falls back to skin "0" when no preference is stored.
        string skinId = PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_SKIN_KEY, "0");
        SkinEntry skin = SkinDao.Instance.GetSkinEntry(skinId);
        setBall(skin);
    }

    private void updateTile()
    {
        // No default is given, so an unset key yields an empty string and the tile falls back to
        // "0", while the tile field keeps the raw stored value.
        string tileId = PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_TILE_KEY);
        tile = tileId.ToString();
        if (tileId != null && tileId != string.Empty)
        {
            setTile(tileId);
        }
        else
        {
            setTile("0");
        }
    }

    private void setBall(SkinEntry skin)
    {
        ball = skin.Id.ToString();
        // In the scene named here, the animation swap is skipped and the sprite branches below
        // always run.
        if (!SceneManager.GetActiveScene().name.Equals("Arvin"))
        {
            if (dogAnimation != null)
            {
                dogAnimation.SetActive(false);
            }
            if (lionAnimation != null)
            {
                lionAnimation.SetActive(false);
            }
            if (defaultAnimation != null)
            {
                defaultAnimation.SetActive(true);
            }
            // First resets to the default animation with the image shown; the two animated skins
            // then override this and return before any sprite is loaded.
            ballImage.enabled = true;
            // These branches need defaultAnimation, lionAnimation and dogAnimation to be assigned,
            // because the null checks above do not cover them.
            if (ball == "101")
            {
                defaultAnimation.SetActive(false);
                ballImage.enabled = false;
                lionAnimation.SetActive(true);
                return;
            }
            else if (ball == "102")
            {
                defaultAnimation.SetActive(false);
                ballImage.enabled = false;
                dogAnimation.SetActive(true);
                return;
            }
        }
        // Skin "0" always takes the recolourable path; e.g. skin 5 with colour 3 loads
        // "UISprites/skins/skin5/skin5_c3".
        if (skin.ColorChange == ColorChangeType.ChangeColor || skin.Id == "0")
        {
            //基于“c”颜色的换色
            string spriteName = "UISprites/skins/skin" + skin.Id + "/skin" + skin.Id + "_c" + GetSelectedColor();
            ballImage.sprite = AssetLoader.Instance.GetSprite(spriteName);
        }
        else if (skin.ColorChange == ColorChangeType.ColorRelation)
        {
            //这个皮肤在涂色的关联表中画了，代表只能画出特定的颜色
            string relativeColor = skin.ColorRelation[int.Parse(GetSelectedColor()) - 1];//这个皮肤在colorchange.xlsx中颜色的对应关系
                                                                                         //根据colorRelation中选中的颜色拿到相应的颜色代码
            string spriteName = "UISprites/skins/skin" + skin.Id + "/skin" + skin.Id + "_c" + relativeColor;
            // ColorRelation is indexed by colour minus one, so colour 1 reads entry 0, and all 17
            // colours resolve only if the list has at least 17 entries.
            ballImage.sprite = AssetLoader.Instance.GetSprite(spriteName);
        }
        else //剩下的是单颜色的，小球不改变颜色
        {
            // Single-colour skins load one sprite with no colour suffix.
            string spriteName = "UISprites/skins/skin" + skin.Id;
            ballImage.sprite = AssetLoader.Instance.GetSprite(spriteName);
        }
        //因为某些皮肤的眼睛会被遮挡，需要把球的动画位置做一些人为调整
        HardCodeToMoveFaceImage(skin.Id.ToString());
    }

    private void HardCodeToMoveFaceImage(string id)
    {
        // Skipped when either eye image is unassigned; outside the excluded scene, the animated
        // skins never get here, because setBall returns before this call.
        if (eyeWhiteImage == null || eyeAnimationImage == null)
        {
            return;
        }
        if (id == "30")
        {
            eyeWhiteImage.transform.localPosition = Vector3.zero;
            eyeAnimationImage.transform.localPosition = Vector3.down * 4;
        }
        else
        {
            eyeWhiteImage.transform.localPosition = Vector3.up * 14;
            eyeAnimationImage.transform.localPosition = Vector3.up * 10;
        }
    }

    private void setTile(string id)
    {
        // The base tile sprite depends only on the selected colour, and the id chooses only the
        // pattern overlay.
        tileImage.sprite = AssetLoader.Instance.GetSprite("UISprites/tiles/tile" + GetSelectedColor());
        Sprite sprite = null;
        // A failed load is swallowed and leaves sprite null.
        try
        {
            sprite = AssetLoader.Instance.GetSprite("UISprites/tiles/tile" + id + "_c");
        }
        catch
        {
        }
        // The pattern is hidden whenever no sprite was obtained, whether the load threw or
        // returned null.
        tilePattern.gameObject.SetActive(sprite != null);
        tilePattern.sprite = sprite;
    }

    private string GetSelectedColor()
    {
        string colorId = PlayerPrefs.GetString("useItem_selectedItemId", "2000");
        // Stored ids start at 2000, so "2005" gives index 5, and anything outside 1..17, including
        // the default "2000", becomes 1. A non-numeric stored value makes int.Parse throw.
        int colorIndex = int.Parse(colorId) - 2000;
        if (colorIndex > 17 || colorIndex < 1)
        {
            colorIndex = 1;
        }
        // Every call also writes the colour into the public color field.
        this.color = colorIndex.ToString();
        return colorIndex.ToString();
    }

    public void PlayBallAudio()
    {
        // The sound plays only while the menu is in place and no ad is showing.
        if (!CartoonMenuCanvasUIController.instance.CartoonMenuMoveOut)
        {
            if (!this.IsAdShowing)
            {
                AudioManager.instance.playMenuJumpOneShot();
            }
        }
    }
}
