/*
 * Runs a treasure-chest reward popup made of a chest animation, a dimmed click-catching overlay,
 * and one card per reward, dealt one click at a time. InitTreasure sets the chest type and builds
 * the overlay. Open stores the lottery entries plus optional coin and gem amounts, then schedules
 * the move and open animations; PlayOpenAnimation enables clicking and deals the first card. Each
 * MyOnMouseDown step advances clickCout through the entry cards, then the coin and gem cards, then
 * a grid of all cards, then CloseTreasure. Closing destroys the cards and fades the overlay, and a
 * coroutine then destroys the popup and may show the beginners guide.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityEngine.UI;

public class TreasureController : MonoBehaviour
{
    public GameObject card;
    public GameObject particleObj;
    public SpriteRenderer treasureRenderer;
    public Animator anima;

    public GameObject cardCountSprite;
    public TextMesh cardCountText;

    /// <summary>
    /// Rewards passed to Open. Entry cards are dealt in this order.
    /// </summary>
    private List<LotteryEntry> entries;
    /// <summary>
    /// Number of accepted click steps. It is also the index of the next card, since each dealing
    /// step adds exactly one card to cards.
    /// </summary>
    private int clickCout;
    /// <summary>
    /// Entry count, plus one for nonzero coins and one for nonzero gems.
    /// </summary>
    private int cardCount;
    private int coins;
    private int gem;

    private TreasureType type;

    /// <summary>
    /// Set only by PlayOpenAnimation. Until then, clicks just shake the chest.
    /// </summary>
    private bool canOpen;
    /// <summary>
    /// Time.time of the last accepted click, used to throttle MyOnMouseDown.
    /// </summary>
    private float lastClickTime;

    /// <summary>
    /// Cards dealt so far, in dealing order. They are hidden one by one as the next is dealt and
    /// laid out together at the end.
    /// </summary>
    private List<CardController> cards = new List<CardController>();

    /// <summary>
    /// Full-canvas overlay created by AddBackground and destroyed by RunPopupDestroy.
    /// </summary>
    private GameObject m_background;

	/// <summary>
	/// Gift sprite scales for each reward kind, applied in InitCard and CardToCoin.
	/// </summary>
	private float tileCardScale = 1.2f;
	private float skinCardScale = 0.8f;
	private float itemCardScale = 1.5f;
	private float coinCardScale = 1.6f;
	private float gemCardScale = 1.8f;

    /// <summary>
    /// Suffix of the next card-click sound, cycling from 1 to 6.
    /// </summary>
    private int soundCont = 1;

    void Start()
    {
        PlayStartAnimation();
        // Blur stays on until RemoveBackground turns it off.
        Camera.main.GetComponent<Blur>().enabled = true;

        // The beginners blocker is hidden while the popup is open and shown again by showGuide.
        CanvasBeginnerBlocker.instance.gameObject.SetActive(false);

        // 一定要使宝箱数量比一切后置，在动画播放前
        UpdateSubObjSortingLayer(cardCountText.gameObject, cardCountSprite.GetComponent<SpriteRenderer>().sortingLayerName, 2);
    }

    /// <summary>
    /// Puts the object's renderer into the given sorting layer, at the given order within that
    /// layer.
    /// </summary>
    private void UpdateSubObjSortingLayer(GameObject obj, string index, int subIndex)
    {
        Renderer r = obj.GetComponent<Renderer>();
        r.sortingLayerName = index;
        r.sortingOrder = subIndex;
    }

    /// <summary>
    /// Walks parent and all its descendants, replacing each shared material's shader with the one
    /// Shader.Find returns for the same name. Because sharedMaterials is changed, every renderer
    /// using those materials is affected.
    /// </summary>
    void SetShaderRecursive(Transform parent)
    {
        Renderer[] renderers = parent.GetComponents<Renderer>();
        foreach (Renderer r in renderers)
        {
            for (int matInd = 0; matInd < r.sharedMaterials.Length; matInd++)
            {
                Material mat = r.sharedMaterials[matInd];
                if (null != mat && mat.shader != null)
                {
                    mat.shader = Shader.Find(mat.shader.name);
                }
            }
        }

        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            SetShaderRecursive(child);
        }
    }

    void Awake()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// Creates the overlay that forwards clicks to MyOnMouseDown, so it has to run before the chest
    /// can be clicked through.
    /// </summary>
    public void InitTreasure(TreasureType t)
    {
        if (UIAutoSize.IS_IPAD == true)
        {
            // On iPad the whole popup is pushed 3 units along z. The laid-out cards get the same
            // offset.
            this.transform.parent.position += Vector3.forward * 3;
        }

        type = t;
        AddBackground();
        // Switches background music to index 3. RunPopupDestroy switches it back to 0.
        AudioManager.instance.switchBGM(3);
    }

    /// <summary>
    /// gotEntries must be non-null, since its Count is read here and on every click step.
    /// </summary>
    public void Open(List<LotteryEntry> gotEntries, int coinsCount, int gemCount)
    {
        entries = gotEntries;
        coins = coinsCount;
        gem = gemCount;

        // Example: 2 entries, 50 coins and 0 gems give cardCount 3.
        int cardCountTemp = gotEntries.Count;
        if (coinsCount != 0)
            cardCountTemp++;
        if (gemCount != 0)
            cardCountTemp++;

        cardCount = cardCountTemp;

        // The move-down animation starts at once and the open animation 0.2 s later. Clicks are
        // only enabled by PlayOpenAnimation.
        Invoke("PlayMoveDownAnimation", 0);
        Invoke("PlayOpenAnimation", 0.2f);
        cardCountSprite.SetActive(true);
        cardCountText.text = cardCount.ToString();

        // Advances the beginners phase only when the current phase is 1.
        if (UserManager.Instance.GetBeginnersCurrentPhase() == 1)
        {
            UserManager.Instance.PushBeginnersToNextPhase();
        }

        Dictionary<string, object> logBaseDict = EventRepotController.getUnRelateGameReportDicBase();
        DortevoReport.Send(EventTag.BEGINNER_CHEST_OPEN, logBaseDict);
    }

    private string GetAnimationName(string animName)
    {
        // Bronze maps to the "wooden_" prefix, and any other unlisted type falls back to
        // "golden_". Example: Silver with "open" gives "silver_open".
        switch (type)
        {
            case TreasureType.Gold:
                return "golden_" + animName;
            case TreasureType.Silver:
                return "silver_" + animName;
            case TreasureType.Bronze:
                return "wooden_" + animName;
            case TreasureType.Magical:
                return "magical_" + animName;
            case TreasureType.Spring:
                return "spring_" + animName;
            default:
                return "golden_" + animName;
        }
    }

    public void PlayStartAnimation()
    {
        anima.Play(GetAnimationName("start"));
        // The drop sound plays 0.2 s after the start animation begins.
        Invoke("PlayStartAudio", 0.2f);
    }

    private void PlayStartAudio()
    {
        AudioManager.instance.playGameAudioWithName("1.CrateDrop_1");
    }

    public void PlayOpenAnimation()
    {
        anima.Play(GetAnimationName("open"));
        canOpen = true;

        // Passes false so dealing the first card does not play the reopen animation over the open
        // one.
        MyOnMouseDown(false); // 防止第一张牌没有展示
    }

    public void PlayMoveDownAnimation()
    {
        anima.Play(GetAnimationName("move"));
    }

    public void PlayMoveLeftAnimation()
    {
        anima.Play(GetAnimationName("left"));
    }

    public void PlayReopenAnimation()
    {
        anima.Play(GetAnimationName("reopen"));
    }

    /// <summary>
    /// Each accepted call is one step, numbered by clickCout before the increment at the end. With
    /// 2 entries and coins only (cardCount 3): steps 0 and 1 deal entries, step 2 deals coins, step
    /// 3 lays out all cards, and step 4 closes. Calls less than 0.4 s after the last accepted one
    /// are ignored.
    /// </summary>
    public void MyOnMouseDown(bool playAnim = true)
    {
        if (!canOpen)
        {
            anima.Play(GetAnimationName("shake"));// 加个摇晃动画
            return;
        }

        // 防止连续点击导致跳过动画
        if (Time.time - lastClickTime < 0.4f)
        {
            return;
        }

        // The step where clickCout equals entries.Count + 2 needs 0.6 s since the last click. That
        // is the layout step when both coins and gems are present, and the close step when only
        // one of them is.
        if (clickCout == entries.Count + 2 && Time.time - lastClickTime < 0.6f)
        {
            return;
        }


        lastClickTime = Time.time;

        // Later steps are checked first. So with no entries, coins or gems (cardCount 0), the
        // first step already lays out the empty card list.
        if (clickCout == cardCount + 1)
        {
            //宝箱关闭
            CloseTreasure();
            AudioManager.instance.playGameAudioWithName("6.CrateClose");
        }
        else if (clickCout == cardCount)
        {
            //展示所有卡牌
            for (int i = 0; i < cards.Count; i++)
            {
                CardController c = cards[i];
                c.ChangeVisible(true);
                // Three columns at x -1, 3 and 7, with rows 4.5 apart starting at y -2.5. Example:
                // i = 4 goes to (3, -7).
                Vector3 newPos = new Vector3(-1 + 4 * (i % 3), -2.5f - 4.5f * (i / 3));

                // Three or fewer cards form a single row at y -5.
                if (cards.Count <= 3)
                {
                    newPos = new Vector3(-1 + 4 * (i % 3), -5);
                }

                if (UIAutoSize.IS_IPAD == true)
                {
                    newPos += Vector3.forward * 3;
                }

                Vector3 newScale = new Vector3(0.7f, 0.7f, 0.7f);

                // 卡牌收纳缩放动画
                iTween.MoveTo(c.gameObject, newPos, 0.5f);
                iTween.ScaleTo(c.gameObject, newScale, 0.5f);
            }

            PlayMoveLeftAnimation();
            cardCountSprite.SetActive(false);
            AudioManager.instance.playGameAudioWithName("4.CardDisplay");
        }
        else if (clickCout < entries.Count)
        {
            //获取宝物
            if (playAnim)
            {
                PlayReopenAnimation();
            }

            // Hides the card dealt on the previous step, which sits at cards[clickCout - 1].
            if (clickCout - 1 >= 0)
            {
                CardController cc = cards[clickCout - 1];
                cc.ChangeVisible(false);
            }

            LotteryEntry entry = entries[clickCout];
            GameObject newCard = GameObject.Instantiate(card);

            InitCard(newCard, entry);

            playDrawCardSound();
        }
        else
        {
            //获得钱
            PlayReopenAnimation();
            if (clickCout - 1 >= 0)
            {
                CardController cc = cards[clickCout - 1];
                cc.ChangeVisible(false);
            }

            // With two extra cards, coins are dealt at step entries.Count and gems at the step
            // after. With one extra card, whichever of coins or gems is nonzero is dealt.
            if (cardCount - entries.Count == 2)
            {
                if (clickCout == entries.Count)
                {
                    GameObject newCard = GameObject.Instantiate(card);
                    InitCard(newCard, null, coins);
                    playDrawCardSound();
                }
                else
                {
                    GameObject newCard = GameObject.Instantiate(card);
                    InitCard(newCard, null, 0, gem);
                    playDrawCardSound();
                }
            }
            else
            {
                if (coins != 0)
                {
                    GameObject newCard = GameObject.Instantiate(card);
                    InitCard(newCard, null, coins);
                    playDrawCardSound();
                }
                else
                {
                    GameObject newCard = GameObject.Instantiate(card);
                    InitCard(newCard, null, 0, gem);
                    playDrawCardSound();
                }
            }
        }

        clickCout++;
        // Shows how many cards are left to deal, clamped at 0. Example with cardCount 3: 2, 1, 0
        // after the dealing steps, then 0 for layout and close.
        cardCountText.text = (cardCount - clickCout >= 0 ? cardCount - clickCout : 0).ToString();
    }

    void playDrawCardSound()
    {
        // Plays "3.CardsClick_D1" through "3.CardsClick_D6", then wraps back to D1.
        AudioManager.instance.playGameAudioWithName("3.CardsClick_D" + soundCont);
        soundCont++;
        if (soundCont > 6)
        {
            soundCont = 1;
        }
    }

    private void InitCard(GameObject Obj, LotteryEntry entry, int coins = 0, int gem = 0)
    {
        CardController card = Obj.GetComponent<CardController>();
        // Sorting order clickCout + 1 stacks each new card above every card dealt before it.
        card.UpdateSortingLayer(clickCout + 1);

        cards.Add(card);

        // Coin and gem cards return early and skip the item lookup. If both arguments are nonzero,
        // coins take precedence.
        if (coins != 0)
        {
            card.Content.text = string.Empty;
            card.Name.text = coins.ToString();
			card.GiftSprite.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f) * coinCardScale;
            card.BgSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/store_l0_normal_bg");
            AutoSizeTextMesh(card.Name);
            return;
        }
        else if (gem != 0)
        {
            card.Content.text = string.Empty;
            card.Name.text = gem.ToString();
            card.GiftSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/item/1201");
			card.GiftSprite.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f) * gemCardScale;
            card.BgSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/store_l0_normal_bg");
            AutoSizeTextMesh(card.Name);
            return;
        }


        string lang = LangController.Instance.getLangCode().ToString();

        switch (entry.ItemType)
        {
            case "skins":
                {
                    // The skin is looked up by entry.Id. The mask sprite is the skin's own when
                    // CustomMask is set, otherwise the default mask.
                    SkinEntry skin = SkinDao.Instance.IdToSkinEntreisDic[entry.Id];
                    card.GiftSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/skins/skin"+skin.Id);
					card.GiftSprite.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f) * skinCardScale;
                    card.SkinLightSprite.gameObject.SetActive(true);
                    card.SkinLightSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/skins/mask/" + (skin.CustomMask ? skin.Id : "default"));

					if (skin.Id == "30") {
						card.GiftSprite.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f) * 1.2f;
						card.SkinLightSprite.gameObject.SetActive(false);
					}
                    card.Name.text = skin.Name;
                    card.BgSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/store_l" + entry.Rare + "_normal_bg");
                    if (entry.CardType == "time_limit")
                    {
                        // Integer division turns TimeLimit, taken as seconds, into whole days:
                        // 172800 gives 2 and 86399 gives 0.
                        card.Content.text = DayString(entry.TimeLimit / 60 / 60 / 24);
                    }
                    else
                    {
                        card.Content.text = string.Empty;
                    }

                    // Only the first skill decides the icon, and ids "0" and "-1" show none. If
                    // skills exist but the first has one of those ids, SkillSprite keeps its
                    // current active state.
                    if (skin.Skills.Count > 0)
                    {
                        SkillEntry skill = skin.Skills[0];
                        if (skill.Id != "0" && skill.Id != "-1")
                        {
                            card.SkillSprite.gameObject.SetActive(true);
                            card.SkillSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/skills/skill" + skill.Id);
                        }
                    }
                    else
                    {
                        card.SkillSprite.gameObject.SetActive(false);
                    }

                    // Money rewards first show the item, fade it out between 0.5 s and 1 s, then
                    // switch to a coin card showing RedeemMoney and fade back in.
                    if (entry.RewardType == LotteryRewardType.Money)
                    {
                        StartCoroutine(CardColorClear(card));
                        StartCoroutine(CardToCoin(card, entry.RedeemMoney));
                    }
                }
                break;

            case "tiles":
                {
                    // Tiles use the "_c" variant of the tile sprite and switch on TileSprite.
                    TileEntry tile = SkinDao.Instance.IdToTileEntreisDic[entry.Id];
                    string name = "tile" + tile.Id;
					card.GiftSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/tiles/"+name + "_c");
					card.GiftSprite.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f) * tileCardScale;
                    card.TileSprite.gameObject.SetActive(true);
                    card.Name.text = tile.Name;
                    card.BgSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/store_l" + entry.Rare + "_normal_bg");
                    if (entry.CardType == "time_limit")
                    {
                        card.Content.text = DayString(entry.TimeLimit / 60/ 60 / 24);
                    }
                    else
                    {
                        card.Content.text = string.Empty;
                    }

                    if (tile.Skills.Count > 0)
                    {
                        SkillEntry skill = tile.Skills[0];
                        if (skill.Id != "0" && skill.Id != "-1")
                        {
                            card.SkillSprite.gameObject.SetActive(true);
                            card.SkillSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/skills/skill" + skill.Id);
                        }
                    }
                    else
                    {
                        card.SkillSprite.gameObject.SetActive(false);
                    }

                    if (entry.RewardType == LotteryRewardType.Money)
                    {
                        StartCoroutine(CardColorClear(card));
                        StartCoroutine(CardToCoin(card, entry.RedeemMoney));
                    }
                }
                break;

            case "ink_bottle":
                {
                    ItemEntry item = SkinDao.Instance.IdToItemEntreisDic[entry.Id];
                    card.GiftSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/Item/" + item.Id);
					card.GiftSprite.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f) * itemCardScale;
                    card.Name.text = item.Name;
                    card.BgSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/store_l" + entry.Rare + "_normal_bg");

                    if (entry.CardType == "time_limit")
                    {
                        card.Content.text = DayString(entry.TimeLimit / 60 / 60 / 24);
                    }
                    else
                    {
                        card.Content.text = string.Empty;
                    }

                    if (item.Skills.Count > 0)
                    {
                        SkillEntry skill = item.Skills[0];
                        if (skill.Id != "0" && skill.Id != "-1")
                        {
                            card.SkillSprite.gameObject.SetActive(true);
                            card.SkillSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/skills/skill" + skill.Id);
                        }
                    }
                    else
                    {
                        card.SkillSprite.gameObject.SetActive(false);
                    }

                    if (entry.RewardType == LotteryRewardType.Money)
                    {
                        StartCoroutine(CardColorClear(card));
                        StartCoroutine(CardToCoin(card, entry.RedeemMoney));
                    }
                }
                break;
            // Item types other than these three leave the card's content as the prefab has it;
            // only the sorting order and name sizing apply.
            default:
            break;
        }

        AutoSizeTextMesh(card.Name);
    }

    private void AutoSizeTextMesh(TextMesh tm)
    {
        // Example: a name 5.4 wide gets fontSize 2.7 * 32 / 5.4 = 16. Names up to 2.7 wide keep
        // their size.
        float w = GetTextMeshW(tm);
        if (w > 2.7f)
        {
            tm.fontSize = (int)(2.7f * 32 / w);
        }
    }

    private float GetTextMeshW(TextMesh tm)
    {
        float w = 0;

        //Iterate Characters
        foreach (char c in tm.text)
        {
            //Get Character Info and accumulate Width
            CharacterInfo ch;

            // Characters for which GetCharacterInfo returns false add no width.
            if (tm.font.GetCharacterInfo(c, out ch, tm.fontSize, tm.fontStyle))
            {
                w += ch.advance;
            }
        }

        //Scale with text transform
        return (w * tm.characterSize * tm.transform.lossyScale.x * 0.1f);
    }

    private IEnumerator CardColorClear(CardController cc)
    {
        yield return new WaitForSeconds(0.5f);
        // Unity's null comparison is also true for a card destroyed by CloseTreasure during the
        // wait.
        if (cc != null)
        {
            iTween.ColorTo(cc.GiftSprite.gameObject, Color.clear, 0.5f);
            iTween.ColorTo(cc.SkillSprite.gameObject, Color.clear, 0.5f);
        }
    }

    private IEnumerator CardToCoin(CardController cc, int cardCoins)
    {
        yield return new WaitForSeconds(1f);
        // Runs after CardColorClear's fade (0.5 s wait plus 0.5 s) has finished, then fades the
        // coin icon back to white.
        if (cc != null)
        {
            cc.GiftSprite.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/Crown_coins");
			cc.GiftSprite.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f) * coinCardScale;
            cc.TileSprite.gameObject.SetActive(false);
            cc.SkinLightSprite.gameObject.SetActive(false);
            cc.Content.text = string.Empty;
            cc.Name.text = cardCoins.ToString();
            iTween.ColorTo(cc.GiftSprite.gameObject, Color.white, 0.5f);
        }
    }

    public void CloseTreasure()
    {
        // Cards are destroyed at once. The overlay and the popup itself are destroyed in
        // RunPopupDestroy, after the fade.
        for (int i = 0; i < cards.Count; i++)
        {
            GameObject.Destroy(cards[i].gameObject);
        }

        transform.GetComponent<SpriteRenderer>().enabled = false;

        GameObject.Destroy(particleObj);

        RemoveBackground();

        StartCoroutine(RunPopupDestroy());

        // 只有在新手阶段结束前关闭宝箱才会判定为新手关闭宝箱，并不刷新UI
        if (!UserManager.Instance.CheckIfBeginnersFinshed())
        {
            // Points OpenTreasureController.Instance at the crown's controller before refreshing
            // its UI.
            OpenTreasureController crown = CartoonMenuController.instance.Crown.GetComponent<OpenTreasureController>();
            OpenTreasureController.Instance = crown;

            crown.UpdateCrownUI();
        }
    }

    private void AddBackground()
    {
        /*******SET UP BACKGROUND*******/
        //Initialize the background texture and color.
        Texture2D tex = new Texture2D(1, 1);
        // A single dark grey pixel at 60% alpha, stretched to the canvas size, dims the scene
        // behind the popup.
        tex.SetPixel(0, 0, new Color((1f / 255f) * 10, (1f / 255f) * 10, (1f / 255f) * 10, 0.6f));
        tex.Apply();

        //Instantiate the background object with the image component.
        m_background = new GameObject("PopupBackground");
        Image image = m_background.AddComponent<Image>();

        Rect rect = new Rect(0, 0, tex.width, tex.height);
        image.sprite = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f));
        image.color = image.color;
        // The overlay starts fully transparent and fades in over 0.4 s.
        image.canvasRenderer.SetAlpha(0f);
        image.CrossFadeAlpha(1f, 0.4f, false);

        //Find which canvas the game is displaying and store it in m_canvasRenderer
        GameObject canvas = GameObject.Find("Canvas");
        //for whatever reason the popups on the store page use ARCanvas, a separate canvas to Canvas, which breaks this algorithm
        if (GameObject.Find("Canvas") != null)
        {
            GameObject other = GameObject.Find("Canvas");
            if (other.GetComponent<Canvas>().sortingOrder > canvas.GetComponent<Canvas>().sortingOrder)
            {
                canvas = other;
            }
        }

        // Each further named canvas that exists replaces the current choice only when its
        // sortingOrder is higher. The highest-ordered canvas wins, and a tie keeps the earlier
        // one.
        if (GameObject.Find("ARCanvas") != null)
        {
            GameObject other = GameObject.Find("ARCanvas");
            if (canvas == null)
            {
                canvas = other;
            }
            else if (other.GetComponent<Canvas>().sortingOrder > canvas.GetComponent<Canvas>().sortingOrder)
            {
                canvas = other;
            }
        }

        if (GameObject.Find("Canvas_Skin_Store") != null)
        {
            GameObject other = GameObject.Find("Canvas_Skin_Store");
            if (canvas == null)
            {
                canvas = other;
            }
            else if (other.GetComponent<Canvas>().sortingOrder > canvas.GetComponent<Canvas>().sortingOrder)
            {
                canvas = other;
            }
        }

        if (GameObject.Find("Canvas_CreateRoom") != null)
        {
            GameObject other = GameObject.Find("Canvas_CreateRoom");
            if (canvas == null)
            {
                canvas = other;
            }
            else if (other.GetComponent<Canvas>().sortingOrder > canvas.GetComponent<Canvas>().sortingOrder)
            {
                canvas = other;
            }
        }

        if (GameObject.Find("Canvas_loading") != null)
        {
            GameObject other = GameObject.Find("Canvas_loading");
            if (canvas == null)
            {
                canvas = other;
            }
            else if (other.GetComponent<Canvas>().sortingOrder > canvas.GetComponent<Canvas>().sortingOrder)
            {
                canvas = other;
            }
        }

        if (GameObject.Find("Canvas_useColor") != null)
        {
            GameObject other = GameObject.Find("Canvas_useColor");
            if (canvas == null)
            {
                canvas = other;
            }
            else if (
                other.GetComponent<Canvas>().sortingOrder >
                canvas.GetComponent<Canvas>().sortingOrder)
            {
                canvas = other;
            }
        }

        if (GameObject.Find("Canvas_NewGameOver") != null) {
            GameObject other = GameObject.Find("Canvas_NewGameOver");
            if (canvas == null) {
                canvas = other;
            }
            else if (other.GetComponent<Canvas>().sortingOrder > canvas.GetComponent<Canvas>().sortingOrder) {
                canvas = other;
            }
        }

        if (canvas == null)
        {
            Debug.LogError("cannot find any canvas");
        }

        /*******Parent*********/
        //Do displaying stuff for the background object.
        m_background.transform.localScale = new Vector3(1f, 1f, 1f);
        // The overlay takes the chosen canvas's sizeDelta. SetParent with false keeps its local
        // scale and position rather than its world position.
        m_background.GetComponent<RectTransform>().sizeDelta = canvas.GetComponent<RectTransform>().sizeDelta;
        m_background.transform.SetParent(canvas.transform, false);

        // 点击任意地方，当成OnMouseDown
        Button btn = m_background.AddComponent<Button>();
        // Any click on the overlay counts as a click on the chest, with the reopen animation
        // enabled.
        btn.onClick.AddListener(() => { MyOnMouseDown(); });
        // With no transition, clicking does not tint the overlay.
        btn.transition = Selectable.Transition.None;
    }

    private void RemoveBackground()
    {
        /*******CLEAR IMAGE*******/
        Camera.main.GetComponent<Blur>().enabled = false;
        // Fades the overlay out over 0.2 s. RunPopupDestroy waits 0.25 s, so the fade finishes
        // before the overlay is destroyed.
        Image image = m_background.GetComponent<Image>();
        if (image != null)
        {
            image.CrossFadeAlpha(0.0f, 0.2f, false);
        }
    }

    private IEnumerator RunPopupDestroy()
    {
        yield return new WaitForSeconds(0.25f);

        GameObject.Destroy(m_background);

        // Destroying the parent also removes this object. Destroy takes effect at the end of the
        // frame, so the lines below still run.
        GameObject.Destroy(transform.parent.gameObject);

        // 第二阶段：宝箱结束后显示新手指引
        if (UserManager.Instance.GetBeginnersCurrentPhase() == 2)
        {
            showGuide();
        }

        UserManager.Instance.checkToShowRate();

        //这里关闭宝箱界面，重新播放背景音乐
        Debug.Log("宝箱界面关闭重启音乐");
        AudioManager.instance.switchBGM(0);
    }

    public void rejectPush()
    {
        showGuide();

        Dictionary<string, object> logBaseDict = EventRepotController.getUnRelateGameReportDicBase();
        // The push reply is reported with B = 0 here. requestPush sends 1 and also asks for
        // permission.
        logBaseDict["B"] = 0;
        DortevoReport.Send(EventTag.ASK_PUSH_REPLY, logBaseDict);
    }

    public void showGuide()
    {
        // Shows guide step 4 on the model object, sets guideNum to -2, and brings back the blocker
        // hidden in Start.
        CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(4, CartoonMenuController.instance.modelController.gameObject, isBeginners: true);
        CartoonMenuController.instance.mCanvasBeginnersGuide.guideNum = -2;

        CanvasBeginnerBlocker.instance.gameObject.SetActive(true);
    }

    public void requestPush()
    {
        showGuide();

        PushManager.RequestPushPermission();

        Dictionary<string, object> logBaseDict = EventRepotController.getUnRelateGameReportDicBase();
        logBaseDict["B"] = 1;
        DortevoReport.Send(EventTag.ASK_PUSH_REPLY, logBaseDict);
    }

    private string DayString(int day)
    {
        return DaysTimeFormatUtil.getDayStr(day);
    }
}
