// Stand-in for Path Magic (Jacovone.PathMagicAnimator): only referenced as a field, nothing is animated.
namespace Jacovone
{
    public class PathMagicAnimator : UnityEngine.MonoBehaviour { }
}
