using UnityEngine;

/// <summary>
/// The joystick area; GameController hides it when the match ends.
/// </summary>
public class MoveBtController : MonoBehaviour
{
    public static MoveBtController Instance;

    void Awake()
    {
        Instance = this;
    }
}
