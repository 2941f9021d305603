using UnityEngine;

/// <summary>
/// Keeps its object hidden: it deactivates the object on Awake, on Start and on every Update.
/// </summary>
public class DisableOnAndroid : MonoBehaviour
{
    void Awake()
    {
        gameObject.SetActive(false);
    }

    // Start is called before the first frame update
    void Start()
    {
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        gameObject.SetActive(false);
    }
}
