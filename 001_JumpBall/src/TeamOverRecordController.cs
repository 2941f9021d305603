using UnityEngine;

/// <summary>
/// Team-match record panel held by PopupController; there is no team match here.
/// </summary>
public class TeamOverRecordController : MonoBehaviour
{
}
