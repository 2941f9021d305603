// Stand-in for Borodar Farland Skies (Cloudy Crown Pro): nothing is drawn; the skybox controller and day-night cycle keep their values.
using UnityEngine;

namespace Borodar.FarlandSkies.Core.Helpers
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        /// <summary>The scene's instance; one is created on a new object when the scene has none.</summary>
        public static T Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<T>();
                if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }
    }
}

namespace Borodar.FarlandSkies.CloudyCrownPro
{
    public class SkyboxController : Core.Helpers.Singleton<SkyboxController>
    {
        public float MoonSize = 0.5f;
        public float CloudsOffset;
        [SerializeField] Light moonLight;

        public Light MoonLight
        {
            get
            {
                if (moonLight == null)
                {
                    var go = new GameObject("MoonLight");
                    go.transform.SetParent(transform, false);
                    moonLight = go.AddComponent<Light>();
                }
                return moonLight;
            }
        }
    }

    public class SkyboxDayNightCycle : Core.Helpers.Singleton<SkyboxDayNightCycle>
    {
        [SerializeField] float timeOfDay;

        /// <summary>Percent of the day, 0 to 100, wrapping around.</summary>
        public float TimeOfDay
        {
            get { return timeOfDay; }
            set { timeOfDay = ((value % 100f) + 100f) % 100f; }
        }
    }
}
