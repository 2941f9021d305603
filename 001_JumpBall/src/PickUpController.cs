/*
 * Holds the state of one spawned pick-up: its value in pCount, a highlight toggle, and a projector
 * sized to the game's scale. PlayGameOverAnimation swaps the child renderer to a transparent
 * material, fades it to clear over 2 seconds, and deactivates the object just after.
 */
using UnityEngine;

public class PickUpController : MonoBehaviour {

    private int pCount = 1;
    private float defaultOrthographicSize = 0.2f;

    public Renderer myRenderer;

    public GameObject modelCube;

    public GameObject HighlightUI;

    public Projector projector;

    void Awake()
    {
        myRenderer = transform.gameObject.GetComponent<Renderer>();
    }

	// Use this for initialization
	void Start () {
        // Example: with a scale rate of 2 the projector's orthographic size becomes 0.4.
        projector.orthographicSize = defaultOrthographicSize * GameController.Instance.GetScaleRate();
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    void OnDestory() {
        
    }

    public void setPCount(int count) {
        pCount = count;
    }

    public int getPCount() {
        return pCount;
    }

    public void UpdateHighlightUI(bool show) {
        HighlightUI.SetActive(show);
    }

    public void PlayGameOverAnimation() {
        Renderer renderer = GetComponentInChildren<Renderer>();
        
        var standardShader = Shader.Find("Transparent/Diffuse");
        // The new transparent material copies the old color, so the fade to clear starts from the
        // same tint.
        var standardMaterial = new Material(standardShader);
        standardMaterial.color = renderer.material.color;

        renderer.material = standardMaterial;

        iTween.ColorTo(gameObject, Color.clear, 2);

        // Fires 0.1 seconds after the 2-second fade ends.
        Invoke("GameOverHidden", 2.1f);
    }

    void GameOverHidden() 
    {
        gameObject.SetActive(false);
    }
}
