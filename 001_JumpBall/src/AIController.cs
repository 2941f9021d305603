/// <summary>
/// A bot's ball on this client. The master moves it (its view is the master's own), so the ball
/// only shows what the RPCs say.
/// </summary>
public class AIController : ParticipantBase
{
    void Awake()
    {
        BaseAwake();
    }

    void FixedUpdate()
    {
        if (GameController.Instance.IsInitFinished)
        {
            BaseFixedUpdate();
        }
    }
}
