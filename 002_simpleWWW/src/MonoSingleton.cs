/*
 * Gives each subclass T one shared component instance through the static instance property. The
 * property finds an existing T in the scene or creates one on a new persistent GameObject, and
 * runs Init when the instance is first bound.
 */
using UnityEngine;

namespace simpleWWW
{
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        private static T _instance = default(T);

        public virtual void Init() { }

        public static T instance
        {
            get
            {
                // Only the first T to awaken is kept; later copies leave _instance unchanged and
                // get no Init call here.
                if(_instance == null)
                {
                    _instance = FindObjectOfType(typeof(T)) as T;

                    if(_instance == null)
                    {
                        Debug.Log("No instance of " + typeof(T) + ", a temporary one is created.");
                        // Adding the component runs its Awake, which binds _instance and calls
                        // Init, so Init is not called again in this branch.
                        _instance = new GameObject("[Singleton]" + typeof(T).ToString(), typeof(T)).GetComponent<T>();

                        DontDestroyOnLoad(_instance);

                        if (_instance == null)
                            Debug.LogError("Problem during the creation of " + typeof(T).ToString());
                    }
                    else
                    {
                        _instance.Init();
                    }
                }
                return _instance;
            }
        }

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
                _instance.Init();
            }
        }


        // reset the instance when the application quits
        private void OnApplicationQuit()
        {
            _instance = null;
        }

    }

}
