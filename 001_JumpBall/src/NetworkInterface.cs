/// <summary>
/// Match logic that is reset before each match.
/// </summary>
public interface NetworkInterface
{
    void Init();
}
