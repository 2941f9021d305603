namespace Start
{
    public static class LoadingScene
    {
        public static void Register()
        {
        }
    }
}
