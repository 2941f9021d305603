namespace Start
{
    /// <summary>The PlayMaker graphs of NetworkManager (fsmMain, fsmConnect, fsmCalcAvg, fsmDisconnected), as transitions.</summary>
    public static class NetworkFsm
    {
        public static void Fill(NetworkManager networkManager)
        {
        }
    }
}
