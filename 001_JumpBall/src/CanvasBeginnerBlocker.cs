using UnityEngine;

/// <summary>
/// Covers the menu during the beginner guide; UserManager and TreasureController show and hide it.
/// </summary>
public class CanvasBeginnerBlocker : MonoBehaviour
{
    public static CanvasBeginnerBlocker instance;

    void Awake()
    {
        instance = this;
    }
}
