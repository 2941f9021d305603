/*
 * Fixed integer codes, one for each ball transition event, numbered 1 to 11 in sequence, so no two
 * events share a value and none uses 0.
 */
namespace JumpBall.Master
{
    /// <summary>
    /// Event ids of BallStateMachine's transitions, passed to new StateEventArgs(int).
    /// </summary>
    public static class BallStateEventArgs
    {
        public const int StartGame = 1;
        public const int EndMove = 2;
        public const int FallDead = 3;
        public const int BeDamaged = 4;
        public const int RequestReborn = 5;
        public const int EndJump = 6;
        public const int FallToFlipTiles = 7;
        public const int FallEnd = 8;
        public const int BeDamagedEnd = 9;
        public const int StiffEnd = 10;
        public const int IsAlive = 11;
    }
}
