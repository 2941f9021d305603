/*
 * Re-resolves shaders by name for a transform and, depth-first, for all its children. Each shared
 * material's shader is replaced by the shader that Shader.Find returns for the same name, and each
 * renderer's name is logged as an error.
 */
using UnityEngine;

public class ResetShader : MonoBehaviour
{
    void Awake()
    {
    }
    void SetShaderRecursive(Transform parent)
    {
        Renderer[] rs = parent.GetComponents<Renderer>();
        foreach (Renderer r in rs)
        {

            Debug.LogError(r.name);

            for (int i = 0; i < r.sharedMaterials.Length; i++)
            {
                Material mat = r.sharedMaterials[i];
                if (null != mat && null != mat.shader)
                {
                    mat.shader = Shader.Find(mat.shader.name);
                }
            }
        }
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform childTrans = parent.GetChild(i);
            SetShaderRecursive(childTrans);
        }
    }
}
