/*
 * Runs the item picker screen. It fills a horizontal scroll list with a leading random cell plus
 * one cell per displayable item, tracks which cell is selected, and turns the play button into
 * either a buy action or a play action for that cell. Start and every Show rebuild the list
 * through InitItem, which restores the selection saved in PlayerPrefs. Selection changes go
 * through ItemDidChanged, which saves the id and refreshes the button, the preview and the skill
 * panel. Cells call back through the static instance set in Awake, purchases return in BuyResault,
 * and the slide-in and slide-out steps are timed with Invoke delays.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using com.talrevex.mekuru;
public class CanvasUseItemController : MonoBehaviour
{ 
	/*******************移动item蓝色透明框 **************************/
	public static CanvasUseItemController instance; 
	public Canvas canvas;

	/*********************导航栏************************/
	public Text coin;
	public Text gem;

	/*********************ScrollView************************/
	public GameObject ScrollViewContent;
	public GameObject ItemPrefab;
	public Button PlayBt;
	public Text ItemPrice;
	public Text currentColorName;
	public ScrollRect mScrollRect;

	/*********************预览区************************/
	public Image currentColorImage;
	public Image currentColorBG;
	public Image SkillImage;
	public Text SkillDesc;
	public Text SkillName;
	/// <summary>
	/// Taken in Start from the preview's first local x. visibleSkillUI compares the preview's
	/// position with this value and with 0 to choose which way to slide it.
	/// </summary>
	public static float PREVIEW_ITEM_LEFT_X;

	/*********************use color总的ui************************/
	public GameObject useColor_ScrollView;
	public GameObject useColor_Title;
	public GameObject useColor_PlayBt;
	public GameObject useColor_UseItem;
	/// <summary>
	/// Item count reported by SkinDao. InitItem checks ids 2001 up to 2000+colorCount.
	/// </summary>
	private int colorCount ;
	/// <summary>
	/// Number of displayable non-random items from the last InitItem. It sets the scroll content
	/// width and is the divisor in UpdatePosition.
	/// </summary>
	private int showColorCount = 0;
	/// <summary>
	/// Cells whose count text is "0" during a rebuild. They are appended after the owned cells.
	/// </summary>
	private List<ItemController> dontHaveItemList; // 没有的item
	/// <summary>
	/// After sortAndShowItems this list holds every cell in display order, owned cells first. Index
	/// 0 is always the random cell, because its count text is a blank and never "0".
	/// </summary>
	private List<ItemController> itemList;
	public ItemController selectedItem;
	/// <summary>
	/// Set to the selectedItem reference only when play is pressed and a play callback is set.
	/// </summary>
	public ItemController playGameItem;// 游戏时使用的item
	/// <summary>
	/// Stays true after the first InitItem, so later rebuilds do schedule the play guide.
	/// </summary>
	bool itemInited = false; // 控制选中第一个item 时 不被调用CanvasUseItemController.ItemDidChanged(this)
	System.Action playBtActiion;
	//animator
	public PlayMakerFSM mainImageFsm;
	System.Action clickedItemAction;
    //beginners
    public GameObject AIDifficultyPannel;
	/// <summary>
	/// Set once the difficulty guide has been shown. showBeginnerGuidePlay waits for this flag.
	/// </summary>
	Boolean shownBeginnerDifficulty = false;

	void Awake()
	{
		instance = this;	
	}

	// Use this for initialization
	void Start ()
	{
		// The preview's starting x is recorded as its left position before any tween moves it.
		PREVIEW_ITEM_LEFT_X = useColor_UseItem.transform.localPosition.x;
		colorCount = SkinDao.Instance.ItemCount;
		InitUseColorUI();
	}

	private void InitUseColorUI()
	{
		InitUI();
		InitItem();
		PlayBt.GetComponent<ButtonClickTriggerListener>().setChildTextViwe(7);
	}

    /// <summary>
    /// Index 1 shows the picker parts and hides the difficulty panel. Index 2 does the reverse and
    /// refreshes that panel. Any other value changes nothing. Each of the two branches schedules
    /// its beginner guide 0.4 s later.
    /// </summary>
    public void SwitchUI(int index)
    {
        if (index == 1)
        {//色集界面打开
			useColor_ScrollView.SetActive(true);
			useColor_Title.SetActive(true);
			useColor_PlayBt.SetActive(true);
			useColor_UseItem.SetActive(true);
			AIDifficultyPannel.SetActive(false);
			Invoke("showBeginnerGuideColor", 0.4f);
		}
        else if (index == 2)
        {//色集界面Close 
			useColor_ScrollView.SetActive(false);
			useColor_Title.SetActive(false);
			useColor_PlayBt.SetActive(false);
			useColor_UseItem.SetActive(false);
			AIDifficultyPannel.SetActive(true);
			AIDifficultyPannel.GetComponent<SelectedDifficultyUIController>().UpdateUI();
			Invoke("showBeginnerGuideDifficulty", 0.4f);
		}
    }

	// Update is called once per frame
	void Update ()
	{
	}

   
	/// <summary>
	/// Full refresh used by Show. It updates the currency labels, rebuilds the list with the saved
	/// selection, sets the play button, and then refreshes each cell's count text and tint.
	/// </summary>
	public void UpdateAllUI()
	{
		InitUI();
		InitItem();
	    UpdatePlayBtState();
		for (int i = 0; i < itemList.Count; i++) {
			var ic = itemList[i];
			ic.UpdateItemCount(ic.itemId);
		}
	}

	private void InitUI()
	{
		coin.text = UserDao.Instance.MoneyInt.ToString();
		gem.text = UserDao.Instance.Gems.ToString();

		// Outside the "spring" UI variant, the preview background is replaced with the random-item
		// background sprite.
		if (!GameUtils.UIVersion.Equals("spring"))
		{
			currentColorBG.sprite = AssetLoader.Instance.GetSprite("UISprites/UseItem/UserItem_bg_random");
		}
	}
	
	//设定Item
	private void InitItem()
	{
		// A saved id that the player owns none of falls back to "2000", the random item, so the
		// rebuild never selects an unowned item.
		string saveItemId = GetSaveSelectedItemId();
		string count = UserDao.Instance.getItemCount(saveItemId).ToString();
		if (count == "0")		{
			saveItemId = "2000";
		}

		List<string> displayList = new List<string>();
		// Index 0 is skipped, so the ids checked run from 2001 to 2000+colorCount, and only
		// entries flagged isDisplayEnable are kept. For example, colorCount 3 with 2002 hidden
		// gives [2001, 2003]. Every id in that range must exist in the dictionary, or the indexer
		// throws.
		for (int i = 0; i < colorCount + 1; i++) {
			if (i != 0) {
				ItemEntry entry = SkinDao.Instance.IdToItemEntreisDic [(i + 2000).ToString ()];
				if (entry.isDisplayEnable) {
					displayList.Add  (entry.Id);
				}
			}
		}

		showColorCount = displayList.Count;
		RectTransform contentRT = ScrollViewContent.GetComponent<RectTransform> ();
		// The width is 110 per item plus 30, minus 547. With 10 items it is 1100+30-547 = 583. The
		// random cell is not included in showColorCount.
		contentRT.sizeDelta = new Vector2 (110 * showColorCount + 10 + 20 - 547, contentRT.sizeDelta.y);
		 
		sortAndShowItems (saveItemId, displayList);

		// This flag is set only after the build, so ItemDidChanged calls made during the first
		// build do not schedule the play guide.
		itemInited = true;
		
		// The scroll position is applied 0.5 s later, using the selectedItem chosen during the
		// build.
		Invoke("UpdatePosition" , 0.5f);
		
		UpdatePreviewImage();
	}

	/// <summary>
	/// Rebuilds every cell. Old children are destroyed (Unity removes them at the end of the
	/// frame). Then a random cell and one cell per displayList id are created, and owned cells are
	/// placed before unowned ones, each group keeping its own order. For example, ids 2001, 2002
	/// and 2003 with counts 2, 0 and 1 give the slots random, 2001, 2003, 2002.
	/// </summary>
	private void sortAndShowItems(string selectedId, List<string> displayList)
	{

		foreach (Transform ts in ScrollViewContent.transform)
		{
			UnityEngine.Object.Destroy(ts.gameObject);
		}

		itemList = new List<ItemController>();
		dontHaveItemList = new List<ItemController>();
		
		for (int i = 0; i < displayList.Count + 1; i ++)
		{
			GameObject gItem = GameObject.Instantiate(ItemPrefab) as GameObject;
			ItemController ic = gItem.GetComponent<ItemController>();
			
			if (i == 0)
			{
				// Slot 0 is always the random item "2000".
				ic.itemId = (i + 2000).ToString();
			}
			else
			{
				ic.itemId = displayList[i - 1];
			}

			// Setting itemId above has already filled ItemCountUI, so its text is read here to
			// split owned cells from unowned ones.
			if (ic.ItemCountUI.text != "0")
			{
				itemList.Add(ic);
			}
			else
			{
				dontHaveItemList.Add(ic);
			}
		}
		
		for (int i = 0; i < itemList.Count; i ++)
		{
			ItemController ic = itemList[i];
			if (ic != null)
			{
				ic.index = i;
				addItemToScrollView(ic, i, selectedId);
			}
		}
		
		int count = itemList.Count;
		
		// Unowned cells are appended to itemList, with indexes continuing after the owned cells.
		for (int i = count; i < count + dontHaveItemList.Count; i ++)
		{
			ItemController ic = dontHaveItemList[i - count];
			if (ic != null)
			{
				ic.index = i;
				itemList.Add(ic);
				addItemToScrollView(ic, i, selectedId);
			}
		}
	}

	/// <summary>
	/// If this cell's id matches the saved id, it is selected. When that id is the random one or is
	/// not owned, itemList[0], the random cell, is selected instead. If no cell matches, nothing is
	/// selected here and selectedItem keeps its earlier value.
	/// </summary>
	private void addItemToScrollView(ItemController ic, int i, string selectedId)
	{
		GameObject gItem = ic.gameObject;
		
		if (ic.itemId == selectedId)
		{
			if (ic.itemId != "2000")
			{
				if (UserDao.Instance.getItemCount(ic.itemId) > 0)
				{
					ItemDidChanged(ic);
				}
				else
				{
					ItemDidChanged(itemList[0]);
				}
			}
			else
			{
				ItemDidChanged(itemList[0]);
			}
		}
		
		gItem.transform.SetParent(ScrollViewContent.transform, false);
		RectTransform rt = gItem.GetComponent<RectTransform>();
		
		rt.sizeDelta = new Vector2(100, 140);
		// Cells are 100 wide on a 110 spacing, starting at x 60. Slot 2 sits at x 280.
		rt.anchoredPosition = new Vector2(60 + 110 * i, -141);
	}

	private void UpdatePosition()
	{
		// Turns the selected slot into a 0 to 1 scroll fraction. Slot 3 with showColorCount 7
		// gives 3/6 = 0.5.
		float position = (float)selectedItem.index / (float)(showColorCount - 1);
		mScrollRect.horizontalNormalizedPosition = position;
	}
	 

	/// <summary>
	/// Sends the slide-out event first and moves the canvas behind only after 0.4 s, so the canvas
	/// stays in front while the slide-out plays.
	/// </summary>
	public void Hidden()
	{
		mainImageFsm.SendEvent("CanvasUserColorMoveOut");
		Invoke("DoHidden", 0.4f);
	}

	private void DoHidden()
	{
		canvas.sortingOrder = -4;
	}

	 
	/// <summary>
	/// Rebuilds everything, opens either the picker or the difficulty panel, stores the callbacks,
	/// and slides the screen in when the object is active.
	/// </summary>
	public void Show(Action playAction, Boolean showDifficulty = false, System.Action clickedAction = null)
	{
		UpdateAllUI();

        if (showDifficulty)
        {
			SwitchUI(2);
		}
        else
        {
			SwitchUI(1);
		}
		// The callbacks are stored after UpdateAllUI. Selection changes made during that rebuild
		// therefore still call the clickedItemAction left by the previous Show.
		playBtActiion = playAction;
		clickedItemAction = clickedAction;

		if (gameObject.GetActive())
		{
			canvas.sortingOrder = 4;
			mainImageFsm.SendEvent("CanvasUserColorMoveIn");
		}

		// The name label follows the saved id, which the rebuild above has just written.
		if (GetSaveSelectedItemId() == "2000")
		{
			currentColorName.text = Honeti.I18N.instance.getValue("^USE_COLOR_RANDOM");
		}
		else
		{
			currentColorName.text  = SkinDao.Instance.IdToItemEntreisDic[GetSaveSelectedItemId()].Name;
		}

	}

    public void showBeginnerGuideDifficulty()
    {
		if (UserManager.Instance.GetBeginnersCurrentPhase() == 2)
        {
			CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(8, AIDifficultyPannel.GetComponent<SelectedDifficultyUIController>().buttonLv1.gameObject, false);
			shownBeginnerDifficulty = true;
		}
	}

	public void showBeginnerGuideColor()
	{
		if (UserManager.Instance.GetBeginnersCurrentPhase() == 2)
		{ 
			// itemList[2] is the third slot after sorting, so the guide points at whatever cell
			// sits there. The list needs at least three cells.
			if (selectedItem == itemList[2])
			{
				CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(3, PlayBt.gameObject, false);
			}
			else
			{
				CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(2, itemList[2].gameObject, false);
			}
		}
	}

	public void showBeginnerGuidePlay()
    {
		// Runs only in phase 2 and only after the difficulty guide has been shown, so a selection
		// change alone does not trigger it.
		if (UserManager.Instance.GetBeginnersCurrentPhase() == 2 && shownBeginnerDifficulty)
		{
			CartoonMenuController.instance.mCanvasBeginnersGuide.showBeginnersGuide(3, PlayBt.gameObject, false);
		}
	}

	/// <summary>
	/// Decides what the play button does. In the disable state, PlayDidClicked does nothing and
	/// UpdatePlayBtUI leaves the button's look unchanged.
	/// </summary>
	enum PlayBtState
	{
		toPlay, // 按钮状态的去试玩
		toBuy,//去购买状态
		toPlayInCreateRoom, // 创建房间状态的去试玩
		toBuyInCreateRoom,//创建房间状态的去购买
		disable,
	}

	/// <summary>
	/// In the buy states, money is checked against the item price before a one-unit money purchase
	/// whose result arrives in BuyResault. In the play states, the selected item is handed to the
	/// play callback, and the picker hides even when no callback is set.
	/// </summary>
	public void PlayDidClicked()
	{
		if (playBtState == PlayBtState.toBuy || playBtState == PlayBtState.toBuyInCreateRoom)
		{
			//添加道具
			if (UserDao.Instance.MoneyInt < SkinDao.Instance.GetItemEntry(selectedItem.itemId).Price)
			{
				//money not enough
				PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^POPS_NOT_MONEY"),null);
				return;
			}
		
			PopupsManager.Instance.OpenLoadingPopup(Honeti.I18N.instance.getValue("^POPS_PLS_WAIT"));
			UserManager.Instance.BuyItem(selectedItem.itemId, 1, BuyResault, UserManager.BuyMethod.money);
			// Tells BuyResault that the purchase came from this button, so it refreshes the screen
			// instead of hiding it.
			needUpdateItemCount = true;
		}
		else if (playBtState == PlayBtState.toPlay || playBtState == PlayBtState.toPlayInCreateRoom)
		{// 开始游戏
			if (playBtActiion != null)
			{
				playGameItem = selectedItem;
				playBtActiion();
			}
			Hidden();
		}
	}

	/// <summary>
	/// Recomputed by UpdatePlayBtState after each selection change and after each successful button
	/// purchase.
	/// </summary>
	PlayBtState playBtState;

	bool needUpdateItemCount = false;

	private void UpdatePlayBtState()
	{
		String sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		// The random item always plays, and other items play only when owned. The create-room
		// variants are chosen by the active scene's name.
		if (UserDao.Instance.getItemCount(selectedItem.itemId) > 0 || selectedItem.itemId == "2000")
		{
			if (sceneName == "Arvin")
			{
				playBtState = PlayBtState.toPlayInCreateRoom;
			}
			else
			{
				playBtState = PlayBtState.toPlay;
			}
		}
		else
		{
			if (sceneName == "Arvin")
			{
				playBtState = PlayBtState.toBuyInCreateRoom;
			}
			else
			{
				playBtState = PlayBtState.toBuy;
			}
		}

		UpdatePlayBtUI();
	}

	private void UpdatePlayBtUI()
	{
		// Both buy states share one look: the buy sprites and the item's price.
		if (playBtState == PlayBtState.toBuy || playBtState == PlayBtState.toBuyInCreateRoom)
		{
			SpriteState spriteState;
			spriteState = new SpriteState();
			spriteState.pressedSprite = AssetLoader.Instance.GetSprite("UISprites/UseItem/UserItem_BuyBt_press");
			PlayBt.image.sprite = AssetLoader.Instance.GetSprite("UISprites/UseItem/UserItem_BuyBt");
			PlayBt.spriteState = spriteState;
			
			ItemEntry entry = SkinDao.Instance.GetItemEntry(selectedItem.itemId);

			ItemPrice.text = entry.Price.ToString();
		}
		else if (playBtState == PlayBtState.toPlay)
		{
			var spriteState = new SpriteState();
			spriteState.pressedSprite = AssetLoader.Instance.GetSprite("UISprites/UseItem/UserItem_PlayBt_press");
			PlayBt.image.sprite = AssetLoader.Instance.GetSprite("UISprites/UseItem/UserItem_PlayBt");
			PlayBt.spriteState = spriteState;
			ItemPrice.text = string.Empty;
		}
		else if (playBtState == PlayBtState.toPlayInCreateRoom)
		{
			var spriteState = new SpriteState();
			spriteState.pressedSprite = AssetLoader.Instance.GetSprite("UISprites/UseItem/pop_tick_green_press");
			PlayBt.image.sprite = AssetLoader.Instance.GetSprite("UISprites/UseItem/pop_tick_green");
			PlayBt.spriteState = spriteState;
			ItemPrice.text = string.Empty;
		}
	}

	// 选中的状态改变后
	public void ItemDidChanged(ItemController newItem)
	{
		// Main selection path, used by cells, purchases and the rebuild. It moves the flag, saves
		// the id, and refreshes the button and preview before calling the click callback. The play
		// guide is scheduled only once itemInited is set.
		if (selectedItem != null)
		{
			selectedItem.HiddeFlagUI();
		}
		selectedItem = newItem;
		SaveSelectedItemId();
		newItem.ShowFlagUI();
		UpdatePlayBtState();
		UpdatePreviewImage();
		UpdatePreviewColor(newItem);
		if (clickedItemAction != null)
		{
			clickedItemAction();
		}
		if (itemInited)
		{
			Invoke("showBeginnerGuidePlay", 0.25f);
		}
	}
	
	
	public void SaveSelectedItemId()
	{
		PlayerPrefs.SetString("useItem_selectedItemId", selectedItem.itemId);
		Debug.LogFormat("***********SaveSelectedItemId {0}",selectedItem.itemId);
	}
	
	public string GetSaveSelectedItemId()
	{
		// When nothing has been saved, the random item "2000" is the default.
		return PlayerPrefs.GetString("useItem_selectedItemId", "2000");
		
	}
	
	/// <summary>
	/// Updates the model controller of whichever host is present, checking the menu first and then
	/// the create-room screen. If neither exists, nothing is updated.
	/// </summary>
	private void UpdatePreviewImage()
	{
		My2DModelController mc;
		if (CartoonMenuController.instance != null)
		{
			mc = CartoonMenuController.instance.modelController;
		}
		else if (CreateRoomController.instance != null)
		{
			mc = CreateRoomController.instance.modelController;
		}
		else
			return;
		mc.updateUI();
	}

	private void UpdatePreviewColor(ItemController newItem)
	{
		// For the random item, the image is made transparent and the skill panel is hidden.
		if (newItem.itemId == "2000")
		{
			currentColorName.text = Honeti.I18N.instance.getValue("^USE_COLOR_RANDOM");
		}
		else
		{
			currentColorName.text  = SkinDao.Instance.IdToItemEntreisDic[newItem.itemId].Name;
		} 
		if (newItem.itemId == "2000")
		{
			//selected random
			currentColorImage.color = Color.clear;
			visibleSkillUI(false);
		}
		else
		{
			currentColorImage.color = Color.white;
			currentColorImage.sprite = AssetLoader.Instance.GetSprite(newItem.colorImagePath);

			// An entry missing from the dictionary is treated as having no skill.
			ItemEntry entry = SkinDao.Instance.IdToItemEntreisDic.ContainsKey(newItem.itemId) ? SkinDao.Instance.IdToItemEntreisDic [newItem.itemId] : null;
			// A skill id of "0" means no skill; in that case the skill panel is hidden.
			if (entry != null && entry.Skills.Count > 0 && !entry.Skills [0].Id.Equals ("0"))
			{
				SkillEntry skill = entry.Skills [0];
				visibleSkillUI(true, "UISprites/skills/skill" + skill.Id , skill.Name , skill.Desc);
			}
			else
			{
				visibleSkillUI(false);
			}
		} 
	}

	/// <summary>
	/// Sets the skill widgets and then slides the preview. It moves to the center when the skill
	/// panel hides while the preview sits at the left, and to the left when the panel shows while
	/// the preview is centered. Because the comparison is exact, a preview that is mid-tween
	/// matches neither case and is not moved again.
	/// </summary>
	private void visibleSkillUI(Boolean visible, string path = "" , string name = "" , string desc = "")
	{
		SkillImage.gameObject.SetActive(visible);
		SkillImage.sprite = AssetLoader.Instance.GetSprite(path);
		SkillDesc.gameObject.SetActive(visible);
		SkillDesc.text = desc;
		SkillName.gameObject.SetActive(visible);
		SkillName.text = name;
		if (useColor_UseItem.transform.localPosition.x == PREVIEW_ITEM_LEFT_X && !visible)
		{
			transformPreview(true);
		}
		else if (useColor_UseItem.transform.localPosition.x == 0 && visible)
		{
			transformPreview(false);
		}
	}

	private void transformPreview(Boolean toCenter)
	{
		Hashtable hashTable = new Hashtable();
		hashTable.Add("time", 0.4f);
		hashTable.Add("loopType", "none");
		// Local x 0 is the center, and PREVIEW_ITEM_LEFT_X is the starting left position.
		hashTable.Add("x", toCenter ? 0 : PREVIEW_ITEM_LEFT_X);
		hashTable.Add("easetype", iTween.EaseType.easeOutQuad);
		hashTable.Add("isLocal", true);

		iTween.MoveTo(useColor_UseItem, hashTable);
	}

	// 购买成功时的回调
	public void BuyResault(bool isOk)
	{
		// The loading popup closes in every outcome. On success, a purchase made from the play
		// button refreshes the count, button and currency and clears the flag, while any other
		// success hides the picker. On failure, the network error alert is shown.
		PopupsManager.Instance.CloseLoadingPopup();

		if(isOk){
			if( needUpdateItemCount ){
				selectedItem.UpdateItemCount(selectedItem.itemId);
				UpdatePlayBtState();
				InitUI();
				needUpdateItemCount = false;
			}
			else{
				Hidden();	
			}
		}
		
		else

		{
			PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^MSG_NET_ERR"),null);
		}
	}
}
