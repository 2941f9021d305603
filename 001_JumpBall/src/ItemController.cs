/*
 * Draws one cell of the item picker and passes clicks to CanvasUseItemController.instance.
 * Assigning itemId fills the whole cell: image, skill badge, count text, tints, name and image
 * path, so a cell is usable only after that assignment. Clicking an owned cell or the random cell
 * selects it, while clicking an unowned cell opens a purchase popup whose success refreshes the
 * count and selects the cell. Every click is also reported together with its outcome.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using com.talrevex.mekuru;

public class ItemController : MonoBehaviour
{
    /// <summary>
    /// Id of the random choice. Its cell shows no image, no count and no skill badge.
    /// </summary>
    public static string RANDOM_ITEM_ID = "2000";
     
	public Text ItemCountUI;
	public Image ItemImageUI; 
    public Image ItemBgImageUI; 
	public Image FlagImageUI;
	public Image NumGrayImage;
	public Image NumGreenImage;
	private string _itemId;

	public string colorName;
	public string colorImagePath;
    public Image SkillImage;

    public Image itemBG;

	public int index;

	/// <summary>
	/// The setter reads stock and item data. Every non-random id must be present in
	/// IdToItemEntreisDic, or the indexer in the name lookup throws.
	/// </summary>
	public string itemId {
        get {
            return _itemId;
        }
        set {
			_itemId = value;
			UpdateItemImage(value);
			UpdateItemCount(value);

            if (_itemId.Equals(RANDOM_ITEM_ID))
			{
				colorName = Honeti.I18N.instance.getValue("^USE_COLOR_RANDOM");
			}
			else
			{
				colorName = SkinDao.Instance.IdToItemEntreisDic[_itemId].Name;
			}
			colorImagePath = "UISprites/Item/" + _itemId;
		}
    }

	
	// Use this for initialization
	void Start()
	{
		if (!GameUtils.UIVersion.Equals("spring") && itemBG != null)
		{
			itemBG.sprite = AssetLoader.Instance.GetSprite("UISprites/UseItem/UserItem_bg_random"); 
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}

	// --- Item  事件 ---
    public void DidBeClicked() 
    {
		// itemNum becomes 1 when the click selects the cell and stays 0 when the click opens the
		// purchase popup. It is sent in the report as "O", with the id as "I".
		int itemNum = 0;
		//获取道具数量
		ItemCountUI.text = UserDao.Instance.getItemCount(itemId).ToString();

        if (itemId.Equals(RANDOM_ITEM_ID)) 
        {
            ItemCountUI.text = " ";

			CanvasUseItemController.instance.ItemDidChanged(this);
            itemNum = 1;
        }
        else if (ItemCountUI.text == "0")
        {//弹出购买界面
			PopupsManager.Instance.OpenPurchaseSyrupPopup (itemId, null, buySuccess, buySuccessInt);
        }
        else
        {
			CanvasUseItemController.instance.ItemDidChanged(this);
            itemNum = 1;
        }

		var event_data = EventRepotController.getUnRelateGameReportDicBase();
		event_data["O"] = itemNum;
		event_data["I"] = itemId;
		DortevoReport.Send(EventTag.ENTER_GAME, event_data);
    }

	/// <summary>
	/// The count is refreshed before selection, so the cell's tint and label already show the new
	/// stock.
	/// </summary>
	public void buySuccess(string responseStr){
		UpdateItemCount(itemId);
		CanvasUseItemController.instance.ItemDidChanged(this);
	}
	
	public void buySuccessInt(int purchasedNum){
	}

	// 隐藏选中框 ui
	public void HiddeFlagUI()
	{
		FlagImageUI.gameObject.SetActive(false);
	}

	public void ShowFlagUI()
	{
		FlagImageUI.gameObject.SetActive(true);
	}

	public void UpdateItemImage(string itemId)
	{ 
        // The badge is hidden first, so a reassigned cell never keeps an earlier item's badge.
        SkillImage.gameObject.SetActive(false);
        
        // The random cell is hidden with a clear color, and its sprite is left unchanged.
        if (itemId.Equals(RANDOM_ITEM_ID))
		{
			//0 color is selected random
			ItemImageUI.color = Color.clear;
		}
		else
		{
			ItemImageUI.sprite = AssetLoader.Instance.GetSprite("UISprites/Item/" + itemId);

			ItemEntry entry =   SkinDao.Instance.IdToItemEntreisDic.ContainsKey(itemId) ? SkinDao.Instance.IdToItemEntreisDic[itemId] : null;

		    if (entry != null && entry.Skills.Count > 0 && !entry.Skills[0].Id.Equals("0"))
			{
                SkillImage.gameObject.SetActive(true); 
                SkillImage.sprite  = AssetLoader.Instance.GetSprite("UISprites/skills/skill" + entry.Skills[0].Id);
			}
		}
	}


	/// <summary>
	/// Updates the item count.
	/// </summary>
	public void UpdateItemCount(string itemId)
	{
		// For example, a count of 0 shows "0", grey tints and the grey badge; a count of 3 shows
		// "3", white tints and the green badge; the random id shows a blank with no badge and no
		// label.
		int count = UserDao.Instance.getItemCount(itemId);
		
		ItemCountUI.text = count.ToString();

		if (itemId.Equals(RANDOM_ITEM_ID))
		{
			//0 color is selected random
			ItemCountUI.text = " ";
		}

		if (ItemCountUI.text == "0")
		{
			ItemCountUI.color = Color.grey;
            // The grey tints are about 0.51 with 0.84 alpha for the background, and 0.67 for the
            // image and both badges.
            ItemBgImageUI.color = new Color(129 / 255f, 129 / 255f, 129 / 255f , 213 / 255f);
            ItemImageUI.color = new Color(171/255f, 171/255f, 171/255f, 255/255f );
            NumGrayImage.color = new Color(171 / 255f, 171 / 255f, 171 / 255f, 255 / 255f);
            NumGreenImage.color = new Color(171 / 255f, 171 / 255f, 171 / 255f, 255 / 255f);
		}
		else if (ItemCountUI.text != " ")
		{
			ItemCountUI.color = Color.white;
			ItemBgImageUI.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f);
            ItemImageUI.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f);
			NumGrayImage.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f);
			NumGreenImage.color = new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f);
		}
        else
        {
            ItemCountUI.color = Color.white;
        }

		NumGrayImage.gameObject.SetActive(!itemId.Equals(RANDOM_ITEM_ID) &&  count == 0 );
		NumGreenImage.gameObject.SetActive(!itemId.Equals(RANDOM_ITEM_ID) && count > 0);

		// A negative count hides the label and both badges.
		ItemCountUI.gameObject.SetActive(!itemId.Equals(RANDOM_ITEM_ID) && !(count < 0));
	}
}
