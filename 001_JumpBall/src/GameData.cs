/*
 * A serializable record of one player's identity, game mode and progress counters. Every
 * constructor with arguments leads to the three-argument one, so a missing name falls back to the
 * id and a missing mode falls back to ENDLESS. The parameterless constructor leaves every field at
 * its default. cloneData copies another record's values into this one, and ToString writes every
 * field on one line for logging.
 */
using System;
using System.Text;
using UnityEngine;

[Serializable]
public class GameData
{
    public string PlayerId;
    public string PlayerName;
    public CartoonMenuController.MODE GameModel;
    public int Level;
    public float TotalSize;
    public float CurrentSize;
    public int CurrentKillCount;
    public int TotalKillCount;
    public int BeKilledCount;
    public int TotalTileCount;

    public GameData()
    {

    }

    public GameData(string id)
        : this(id, id)
    {

    }

    public GameData(string id, CartoonMenuController.MODE model)
        : this(id, id, model)
    {

    }

    public GameData(string id, string name)
        : this(id, name, CartoonMenuController.MODE.ENDLESS)
    {

    }

    public GameData(string id, string name, CartoonMenuController.MODE model)
    {
        this.PlayerId = id;
        this.PlayerName = name;
        this.GameModel = model;
    }

    /// <summary>
    /// Copies every field except PlayerId, so the receiving record keeps its own identity while
    /// taking the other's name, mode, size and counters.
    /// </summary>
    public void cloneData(GameData data)
    {
        this.PlayerName = data.PlayerName;
        this.GameModel = data.GameModel;
        this.Level = data.Level;
        this.CurrentSize = data.CurrentSize;
        this.BeKilledCount = data.BeKilledCount;
        this.TotalTileCount = data.TotalTileCount;
        this.TotalSize = data.TotalSize;
        this.TotalKillCount = data.TotalKillCount;
        this.CurrentKillCount = data.CurrentKillCount;
    }

    /// <summary>
    /// The labels carry an m prefix that the fields themselves lack, and the values print in
    /// declaration order.
    /// </summary>
    public override String ToString()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("GameData ToString: ").
            Append("mPlayerId = ").Append(this.PlayerId).
            Append(", mPlayerName = ").Append(this.PlayerName).
            Append(", mGameModel = ").Append(this.GameModel).
            Append(", mLevel = ").Append(this.Level).
            Append(", mTotalSize = ").Append(this.TotalSize).
            Append(", mCurrentSize = ").Append(this.CurrentSize).
            Append(", mCurrentKillCount = ").Append(this.CurrentKillCount).
            Append(", mTotalKillCount = ").Append(this.TotalKillCount).
            Append(", mBeKilledCount = ").Append(this.BeKilledCount).
            Append(", mTotalTileCount = ").Append(this.TotalTileCount);
        return builder.ToString();
    }
}
