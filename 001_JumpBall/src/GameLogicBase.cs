/*
 * Abstract base for game modes that supply AI and player colors and register AI players.
 */
using UnityEngine;

public abstract class GameLogicBase : MonoBehaviour
{

    public abstract string GetAIColor(int count, int index);
    public abstract string GetSelfColor();
    public abstract void AddAI(string color, string name);

    public void RemoveAI(string aiPlayerName)
    {
    }
}
