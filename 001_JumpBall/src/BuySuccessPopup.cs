/*
 * Shows the item just bought. It sets the main sprite and the count text, and optionally a second
 * sprite. Skin images also get a per-skin or default mask. It then opens through
 * CustomPopup.OpenWithAction and plays the purchase sound. OpenWithAnimation also stores a target
 * position, a target scale and callbacks, swaps the close buttons and hooks Animate to the
 * alternate one. Animate tweens the item toward the target and hides the title and description;
 * 1.2 seconds later, Destroy runs the stored callbacks and closes the popup without animation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Honeti;

public class BuySuccessPopup : CustomPopup
{
    public Image image;
    public Image image1;
    public Image skinMask;
    public Text description;
    public GameObject item;
    public GameObject mLight;
    public GameObject closeButton;
    public GameObject closeButton1;
    public GameObject title;
    public GameObject desc;
    /// <summary>
    /// Targets for the tweens in Animate; only OpenWithAnimation sets them.
    /// </summary>
    Vector3 moveTo;
    Vector3 scaleTo;
    /// <summary>
    /// Both callbacks are cleared after they run in Destroy, so each fires at most once per
    /// OpenWithAnimation call.
    /// </summary>
    System.Action mCallback;
    System.Action<UIType> mCallback1;
    UIType mType;

    public void OpenWithData(string id, string imageStr, string count)
    {
        image.sprite = AssetLoader.Instance.GetSprite(imageStr);
        description.text = count;
        image.preserveAspect = true;
        image1.gameObject.SetActive(false);
        // Only sprite paths containing "UISprites/skins" get the skin mask, and the id must then
        // be a key in the skin dictionary.
        if (imageStr.Contains("UISprites/skins"))
        {
            setMask(id);
        }
        // Passing null keeps whatever confirm callback CustomPopup already holds, because
        // OpenWithAction only replaces it when given a non-null action.
        OpenWithAction (null);
        AudioManager.instance.playGameAudioWithName("9.Purchase", true);
     }
    public void OpenWithData(string id, string imageStr,string imageStr1, string count)
    {
        image.sprite = AssetLoader.Instance.GetSprite(imageStr);
        description.text = count;
        image.preserveAspect = true;
        // A null second path hides image1; a non-null one shows it with that sprite.
        if(imageStr1!=null){
            image1.gameObject.SetActive(true);
            image1.sprite = AssetLoader.Instance.GetSprite(imageStr1);
            image1.preserveAspect = true;
        }else{
            image1.gameObject.SetActive(false);
        }
        if (imageStr.Contains("UISprites/skins"))
        {
            setMask(id);
        }
        OpenWithAction (null);
        AudioManager.instance.playGameAudioWithName("9.Purchase", true);
    }
    public void OpenWithData(string id, string imageStr, string count, System.Action cancelAction)
    {
        image.sprite = AssetLoader.Instance.GetSprite(imageStr);
        description.text = count;
        image.preserveAspect = true;
        image1.gameObject.SetActive(false);
        if (imageStr.Contains("UISprites/skins"))
        {
            setMask(id);
        }
        // cancelAction goes to OpenWithAction, which stores it as the confirm callback, so it runs
        // when Confirm is called.
        OpenWithAction (cancelAction);
        AudioManager.instance.playGameAudioWithName("9.Purchase", true);
    }
    public void OpenWithAnimation(string id, string imageStr, string count, Vector3 moveToV3, Vector3 scaleToV3, System.Action callBack, System.Action<UIType> callBack1, UIType type){
        mType = type;        
        moveTo = moveToV3;
        scaleTo = scaleToV3;
        mCallback = callBack;
        mCallback1 = callBack1;
        image.sprite = AssetLoader.Instance.GetSprite(imageStr);
        description.text = count;
        image.preserveAspect = true;
        image1.gameObject.SetActive(false);
        if (imageStr.Contains("UISprites/skins"))
        {
            setMask(id);
        }
        OpenWithAction (null);
        AudioManager.instance.playGameAudioWithName("9.Purchase", true);
        closeButton.SetActive(false);
        closeButton1.SetActive(true);
        // Clicking the alternate close button starts Animate instead of the plain close path
        // hidden just above.
        Button btn = closeButton1.GetComponent<Button>();
        btn.onClick.AddListener(Animate);
    }
 
    private void setMask(string id)
    {
        skinMask.gameObject.SetActive(true);
        // A skin flagged CustomMask uses a mask file named by its own id; any other skin uses
        // "UISprites/skins/mask/default".
        SkinEntry entry = SkinDao.Instance.IdToSkinEntreisDic[id];
        skinMask.sprite = AssetLoader.Instance.GetSprite("UISprites/skins/mask/" + (entry.CustomMask ? entry.Id : "default"));
    }

    private void Animate()
    {
        // The scale and move tweens both last 1 second with the same easing, so they run side by
        // side.
        Hashtable scaleArgs = new Hashtable();
        scaleArgs.Add("scale", scaleTo);
        scaleArgs.Add("time", 1.0f);
        scaleArgs.Add("easetype", iTween.EaseType.easeOutQuad);
        scaleArgs.Add("loopType", "None");
        iTween.ScaleTo(item, scaleArgs);

        Hashtable moveArgs = new Hashtable();
        moveArgs.Add("position", moveTo);
        moveArgs.Add("time", 1.0f);
        moveArgs.Add("easetype", iTween.EaseType.easeOutQuad);
        moveArgs.Add("loopType", "None");
        iTween.MoveTo(item, moveArgs);

        RemoveBackground();
        title.SetActive(false);
        desc.SetActive(false);
        // The 1.2 second delay outlasts the 1 second tweens, so the item reaches its target before
        // Destroy hides it; Invoke finds the method by the name "Destroy".
        Invoke("Destroy", 1.2f);
    }

    private void Destroy(){
        // mCallback runs before mCallback1, which receives the UIType saved when the popup was
        // opened.
        if(mCallback != null){
            mCallback();
            mCallback = null;
        }
        if(mCallback1 != null){
            mCallback1(mType);
            mCallback1 = null;
        }
        item.SetActive(false);
        CloseWithoutAnimation();
    }

	void Start () {
	
	}
	
	void Update () {
	
	}
}
