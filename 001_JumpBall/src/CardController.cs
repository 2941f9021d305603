/*
 * Sets the sorting layer and order of a card's sprite and text parts, and shows or hides them
 * together. The layer is chosen by the card's index and the parts are stacked inside it. The
 * shadow text meshes NameS and ContentS are not touched by either method.
 */
using UnityEngine;

public class CardController : MonoBehaviour {
	public SpriteRenderer OutlineSprite;
	public SpriteRenderer BgSprite;
	public SpriteRenderer GiftSprite;
	public SpriteRenderer TileSprite;
	public SpriteRenderer SkillSprite;
	public SpriteRenderer SkinLightSprite;

	public TextMesh Name;
	public TextMesh Content;

	// shadow
	public TextMesh NameS;
	public TextMesh ContentS;

	// Use this for initialization
	void Start () {
	
	}
	
	/// <summary>
	/// The layer name is the index as text, so index 4 uses the layer "4", and a layer with that
	/// name must exist. Inside it the background is at 0, the tile at 1, the gift, Name and Content
	/// at 2, and the skill, outline and skin light at 3. Parts with the same order have no fixed
	/// order between them.
	/// </summary>
	public void UpdateSortingLayer(int index) {
        UpdateSubObjSortingLayer(BgSprite.gameObject, index, 0);
		UpdateSubObjSortingLayer(GiftSprite.gameObject, index, 2);
		UpdateSubObjSortingLayer(TileSprite.gameObject, index, 1);
		UpdateSubObjSortingLayer(SkillSprite.gameObject, index, 3);
		UpdateSubObjSortingLayer(Name.gameObject, index, 2);
		UpdateSubObjSortingLayer(Content.gameObject, index, 2);
        UpdateSubObjSortingLayer(OutlineSprite.gameObject, index, 3);
        UpdateSubObjSortingLayer(SkinLightSprite.gameObject, index, 3);
	}

	/// <summary>
	/// Every part passed in must carry a Renderer component, because GetComponent is not checked
	/// for null before it is used.
	/// </summary>
	private void UpdateSubObjSortingLayer(GameObject obj, int index, int subIndex) {
		Renderer renderer = obj.GetComponent<Renderer>();
		renderer.sortingLayerName = index.ToString();
		renderer.sortingOrder = subIndex;
	}
    
    /// <summary>
    /// Sprites are hidden by disabling their renderers. The text meshes stay enabled and are turned
    /// transparent with Color.clear, and they come back as white.
    /// </summary>
    public void ChangeVisible(bool visible) {
        OutlineSprite.enabled = visible;
        BgSprite.enabled = visible;
        GiftSprite.enabled = visible;
        TileSprite.enabled = visible;
        SkillSprite.enabled = visible;
        SkinLightSprite.enabled = visible;
        Name.color = visible ? Color.white : Color.clear;
        Content.color = visible ? Color.white : Color.clear;
    }
}
