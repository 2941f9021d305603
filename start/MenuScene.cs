namespace Start
{
    public static class MenuScene
    {
        public static void Register()
        {
        }
    }
}
