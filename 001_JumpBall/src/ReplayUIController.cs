using UnityEngine;

/// <summary>
/// Replay controls of the match scene (GameController.ruc); replays are not recorded here.
/// </summary>
public class ReplayUIController : MonoBehaviour
{
}
