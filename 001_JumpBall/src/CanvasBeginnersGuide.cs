/*
 * Runs a tutorial overlay that highlights one UI object at a time. showBeginnersGuide lifts the
 * target into this overlay's container, hooks hide onto its buttons, and starts a hand animation
 * placed near it with a per-step offset. When the player taps the target, hide returns it to its
 * original parent and stops both hands. It then runs any follow-up chosen by guideNum and a
 * one-shot hideAndAction callback. Only one target is tracked at a time, through copiedItem and
 * oldParent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CanvasBeginnersGuide : MonoBehaviour {

    public GameObject lefthand;
    public GameObject righthand;
    public GameObject container;

    private GameObject vsBotBtn;
    private GameObject crownBtn;
    private GameObject colorBtn;
    private GameObject playBtn;

    //记录被拷贝克隆的物件
    private GameObject copiedItem;
    //原始父物件
    private GameObject oldParent;

    //记录翻译过的文字
    private string savedText;

    //特定顺序点击开始的头像，一定要加按钮
    public void showBeginnersGuide(int num, GameObject obj, bool handSide = false, bool isBeginners = false)
    {
        // While disable is set, no guide is shown and this object stays as it is.
        if (disable) {
            return;
        }
		{
        this.gameObject.SetActive (true);
        //替换文字
        saveTranslatedText (obj);
        
        GameObject xori = obj;
        // Recorded before reparenting so hide can put the object back.
        oldParent = xori.transform.parent.gameObject;//记录原始父物件
        // worldPositionStays true keeps the target where it is on screen while it moves into the
        // container.
        xori.transform.SetParent(container.transform, true);
        addOnclickListener(xori); //加入关闭回调
        Transform tfr = xori.transform;
        RectTransform reXori = xori.GetComponent<RectTransform>();
        float posX = 0, posY = 0;
        // Each position starts from the target's world position minus half the left hand's rect
        // size, then adds a per-step offset; any other num adds none. Example: num 4, target at
        // (500, 800), hand rect 100 × 120 gives (500 − 50 + 210, 800 − 60 + 27) = (660, 767).
        switch (num) {
        case 0:
            posX = tfr.position.x - lefthand.GetComponent<RectTransform>().rect.size.x / 2;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2 + 30;
            break;
        case 1:
            posX = tfr.position.x + lefthand.GetComponent<RectTransform>().rect.size.x / 2;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2 + 40;
            break;
        case 2:
            posX = tfr.position.x - lefthand.GetComponent<RectTransform>().rect.size.x / 2 + 30;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2 + 50;
            break;
        case 3:
            posX = tfr.position.x - lefthand.GetComponent<RectTransform>().rect.size.x / 2;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2 + 30;
            break;
        
        //以下为选择皮肤和地图的引导
        case 4:
            posX = tfr.position.x - lefthand.GetComponent<RectTransform>().rect.size.x / 2+210;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2+27;
            break;
        case 5:
            posX = tfr.position.x - lefthand.GetComponent<RectTransform>().rect.size.x / 2+150;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2+40;
            break;
        case 6:
            posX = tfr.position.x - lefthand.GetComponent<RectTransform>().rect.size.x / 2+25;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2+40;
            break;
        case 7:
            posX = tfr.position.x - lefthand.GetComponent<RectTransform>().rect.size.x / 2+150;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2+35;
            break;
        case 8:
            posX = tfr.position.x - lefthand.GetComponent<RectTransform>().rect.size.x / 2;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2+30;
            break;
        default:
            posX = tfr.position.x - lefthand.GetComponent<RectTransform>().rect.size.x / 2;
            posY = tfr.position.y - lefthand.GetComponent<RectTransform>().rect.size.y / 2;
            break;
        }
        // handSide false animates the left hand, true the right; both positions use the left
        // hand's size.
        if (!handSide) {
            Vector3 xv3 = new Vector3(posX, posY, reXori.position.z);
            HandSwiching hs = lefthand.GetComponent<HandSwiching>();
            hs.SetupPositionToStart(xv3);
        } 
        else {
            Vector3 xv3 = new Vector3(posX, posY, reXori.position.z);
            HandSwiching hs = righthand.GetComponent<HandSwiching>();
            hs.SetupPositionToStart(xv3);
        }
        }

    }

    private void Start(){
        // An overlay left active in the scene is hidden and reset before first use.
        if (this.gameObject.GetActive())
        {
           
            this.gameObject.SetActive(false);
            hide();

        }
    }
    private void Update () {
		
	}
    /// <summary>
    /// guideNum −1 and −2 select follow-up actions in hide and are reset to 0 once used; other
    /// values trigger nothing there.
    /// </summary>
    public int guideNum;
    public bool disable;
    //关闭引导按钮时，释放变形的头像，并回归原有父物件
    public void hide(){
        Debug.Log("隐藏新手引导选颜色按钮");
        HandSwiching hsL = lefthand.GetComponent<HandSwiching>();
        HandSwiching hsR = righthand.GetComponent<HandSwiching>();
        // Both hands are stopped regardless of which one was animating.
        hsL.StopAnimating();
        hsR.StopAnimating();
        if (copiedItem != null) {
            // Returned to its recorded parent, keeping its world position.
            copiedItem.transform.SetParent(oldParent.transform, true);
			if (guideNum == -1) {
				guideNum = 0;
				CartoonMenuController.instance.OffLineUseItemCallBack ();
                Debug.Log("++++++++++++++++++++++++++++++++CartoonMenuController.instance.OffLineUseItemCallBack ();");
			} else if (guideNum == -2) {
				guideNum = 0;
				// Store tab 0 opens if skin "1" is owned or rented. Otherwise tab 1 opens if tile
				// "3002" is; if neither, nothing opens.
				if (UserDao.Instance.hasOwnedSkin ("1") || UserDao.Instance.GetOwnedItemType("1") == OwnedItemType.RentTimeLimit) {
					CartoonMenuController.instance.openStore (0); 
				} else if (UserDao.Instance.hasOwnedTile ("3002") || UserDao.Instance.GetOwnedItemType("3002") == OwnedItemType.RentTimeLimit) {
					CartoonMenuController.instance.openStore (1);
				}
			}
            // Clearing it makes later calls skip the return and the follow-up.
            copiedItem = null;
        }
        this.gameObject.SetActive(false);
        // The callback runs once and is cleared, so a caller must assign it again for the next
        // guide.
        if (hideAndAction != null) {
            hideAndAction();
            hideAndAction = null;
        }
    }

    public Action hideAndAction;

    // 添加关闭回调
    private void addOnclickListener(GameObject obj) {
        // Recorded so hide knows which object to return.
        this.copiedItem = obj;
        Button btn = obj.GetComponent<Button>();
        bool hasBtn = false;
        if (btn != null) {
            hasBtn = true;
            btn.onClick.AddListener(hide);
        }
        else {
            // With no Button on the object itself, buttons found among its children get the
            // listener instead.
            Button[] btns = obj.GetComponentsInChildren<Button>();
            for (int i = 0; i < btns.Length; i++) {
                Button b = btns[i];
                hasBtn = true;
                b.onClick.AddListener(hide);
            }
            foreach (Transform child in obj.transform) {
                Button[] btnsChild = child.gameObject.GetComponentsInChildren<Button>();
                for (int i = 0; i < btnsChild.Length; i++) {
                    Button b = btnsChild[i];
                    hasBtn = true;
                    b.onClick.AddListener(hide);
                }
            }
        }
        // With no button anywhere, one is added so tapping the target still closes the guide.
        if (!hasBtn) {
            obj.AddComponent<Button>();
            Button b = obj.GetComponent<Button>();
            b.onClick.AddListener(hide);
        }
    }
    //保存翻译原始
    private void saveTranslatedText(GameObject obj) {
        // Only the first Text found is saved; with no Text, savedText keeps its earlier value.
        Text[] kids = obj.GetComponentsInChildren<Text>();
        for (int i = 0; i < kids.Length; i++) {
            if(i==0){
                Text t = kids[i];
                savedText = t.text;
            }
        }
    }
    //还原翻译原始
    private void setTranslatedText(GameObject obj) {
        // Writes savedText back into the first Text found, the same one saveTranslatedText reads.
        Text[] kids = obj.GetComponentsInChildren<Text>();
        for (int i = 0; i < kids.Length; i++) {
            if(i==0){
                Text t = kids[i];
                t.text = savedText;
            }
        }
    }
}
