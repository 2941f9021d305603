using UnityEngine;

/// <summary>
/// Base of every popup: opening shows the popup's object and its background, closing hides both and
/// destroys the popup, since PopupsManager makes a new one for each opening.
/// </summary>
public class Popup : MonoBehaviour
{
    /// <summary>
    /// The dimmed layer behind the popup; may be left empty.
    /// </summary>
    public GameObject mBackground;

    /// <summary>
    /// Sorting order of the canvas OpenWithCanvas gives the popup, above every scene canvas.
    /// </summary>
    public int mCanvasSortingOrder = 100;

    public void Open()
    {
        if (mBackground != null)
        {
            mBackground.SetActive(true);
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Opens on a canvas of the popup's own, so it shows above any scene, e.g. while loading.
    /// </summary>
    public void OpenWithCanvas()
    {
        Canvas canvas = GetComponent<Canvas>();
        if (canvas == null)
        {
            canvas = gameObject.AddComponent<Canvas>();
        }
        canvas.sortingOrder = mCanvasSortingOrder;
        Open();
    }

    /// <summary>
    /// Public so it can also be called by name through Invoke.
    /// </summary>
    public void Close()
    {
        CloseWithoutAnimation();
    }

    public void CloseWithoutAnimation()
    {
        RemoveBackground();
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// Hides only the background; the popup itself stays open.
    /// </summary>
    public void RemoveBackground()
    {
        if (mBackground != null)
        {
            mBackground.SetActive(false);
        }
    }
}
