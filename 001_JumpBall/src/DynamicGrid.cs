using UnityEngine;
using UnityEngine.UI;

public class DynamicGrid : MonoBehaviour {
	public int row;
	public int col;
	public int padding;

	// Use this for initialization
	void Start () {
		RectTransform parent = this.gameObject.GetComponent<RectTransform> ();
		GridLayoutGroup grid = this.gameObject.GetComponent<GridLayoutGroup> ();
		// Splits the rect into col by row cells with padding between them, e.g. width 400, padding
		// 10, col 3 gives (400 - 20) / 3 ≈ 126.7. Runs once at Start, so later resizes keep the
		// old size; col or row of zero divides by zero.
		grid.cellSize = new Vector2 ((parent.rect.width - padding * (col-1)) / col, (parent.rect.height - padding * (row-1)) / row);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
