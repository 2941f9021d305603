// Stand-in for Unity Standard Assets' Blur image effect: nothing is drawn, so it only holds its enabled state.
namespace UnityStandardAssets.ImageEffects
{
    public class Blur : UnityEngine.MonoBehaviour { }
}
