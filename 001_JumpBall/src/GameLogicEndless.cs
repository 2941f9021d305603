using UnityEngine;

/// <summary>
/// Endless mode takes AI colours from the shared endless logic.
/// </summary>
public class GameLogicEndless : GameLogicBase
{

    private string roomNextColor;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    public override string GetAIColor(int count, int index)
    {
        return NetworkManager.Instance.endlessLogic.GetAvaiableColor(null);
    }

    /// <summary>
    /// roomNextColor is never assigned here, so this returns null unless set elsewhere.
    /// </summary>
    public override string GetSelfColor()
    {
        return roomNextColor;
    }

    public override void AddAI(string color, string name)
    {

    }
}
