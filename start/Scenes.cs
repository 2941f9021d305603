namespace Start
{
    /// <summary>Every scene and prefab builder, registered by name with UnityEngine.Builders.</summary>
    public static class Scenes
    {
        public const string First = "Loading";

        public static void RegisterAll()
        {
            LoadingScene.Register();
            MenuScene.Register();
            ArvinScene.Register();
        }
    }
}
