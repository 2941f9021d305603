using UnityEngine;
/// <summary>
/// Holds only a camera reference set in the editor.
/// </summary>
public class ARKitCameraController : MonoBehaviour {

    /// <summary>
    /// 主摄像机
    /// </summary>
    public Camera m_camera;
}
