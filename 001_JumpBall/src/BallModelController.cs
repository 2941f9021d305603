using UnityEngine;

/// <summary>
/// Draws this renderer one layer above where it started.
/// </summary>
public class BallModelController : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Renderer myRender = gameObject.GetComponent<Renderer>();
        int myOrder = myRender.sortingOrder;
        myRender.sortingOrder = myOrder + 1;
    }

    // Update is called once per frame
    void Update()
    {
        Renderer myRender = gameObject.GetComponent<Renderer>();

        // Logs the order every frame.
        Debug.LogFormat("myball sorting order: {0}", myRender.sortingOrder);
    }
}
