namespace JumpBall.Master
{
    /// <summary>
    /// The synchronisation options a ClientPhotonView is created with; the view keeps no use for them.
    /// </summary>
    public class ClientPhotonTransformViewPositionModel
    {
        public enum InterpolateOptions
        {
            SynchronizeValues,
            Lerp
        }

        public enum ExtrapolateOptions
        {
            SynchronizeValues
        }
    }
}
