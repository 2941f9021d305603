using UnityEngine;

/// <summary>
/// The jump button; GameController hides it when the match ends.
/// </summary>
public class JumpBtController : MonoBehaviour
{
    public static JumpBtController Instance;

    void Awake()
    {
        Instance = this;
    }
}
