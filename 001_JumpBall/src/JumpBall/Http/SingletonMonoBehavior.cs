using UnityEngine;

namespace JumpBall.Http
{
    /// <summary>
    /// The one T of the app: the first one found in the scene, else a new one on its own object kept
    /// across scenes.
    /// </summary>
    public static class SingletonMonoBehavior<T, TBase> where T : TBase where TBase : MonoBehaviour
    {
        private static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = Object.FindObjectOfType<T>();
                }
                if (instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
                return instance;
            }
        }
    }
}
