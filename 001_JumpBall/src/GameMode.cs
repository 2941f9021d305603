/// <summary>
/// Kind of match: the timed match against bots, or the tutorial.
/// </summary>
public enum GameMode
{
    Endless,
    Guide
}
