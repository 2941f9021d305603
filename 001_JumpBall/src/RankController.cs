using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The local player's place among the match's balls by the master's rule
/// (PluginHelper.CompareParticipantRank): more pickups first, then the one that reached its value
/// earlier, then the higher player id. RankText shows it every half second until StopUpdateUI.
/// </summary>
public class RankController : MonoBehaviour
{
    public static RankController Instance;

    public Text RankText;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        InvokeRepeating("UpdateUI", 0.5f, 0.5f);
    }

    void UpdateUI()
    {
        if (GameController.Instance.IsInitFinished)
        {
            RankText.text = GetMyRank().ToString();
        }
    }

    public void StopUpdateUI()
    {
        CancelInvoke("UpdateUI");
    }

    public int GetMyRank()
    {
        ParticipantBase me = GameController.Instance.MyPlayerMove;
        int rank = 1;
        foreach (ParticipantBase pb in GameController.Instance.AllPlayerIdParticipantDict.Values)
        {
            if (pb != me && RanksBefore(pb, me))
            {
                rank++;
            }
        }
        return rank;
    }

    static bool RanksBefore(ParticipantBase a, ParticipantBase b)
    {
        if (a.pickUpCount != b.pickUpCount)
        {
            return a.pickUpCount > b.pickUpCount;
        }
        if (a.LastTimeSetPickUpValue != b.LastTimeSetPickUpValue)
        {
            return a.LastTimeSetPickUpValue < b.LastTimeSetPickUpValue;
        }
        return a.PlayerId > b.PlayerId;
    }
}
