/*
 * Holds inspector references for the AR scene, such as canvases, camera, light, plane prefab, hint
 * text, guides and back button. It has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using JumpBall.MasterClientShare;
using UnityEngine.SceneManagement;

public class ARKitManager : MonoBehaviour {
    public GameObject backgroundCanvas;
    public GameObject uiLevel;
    public GameObject mainCamera;
    public GameObject lightInScene;
    public GameObject planePrefab;
    public GameObject arKitCameraManager;
    public Text ARKitHint;
    public RectTransform canvasRectTransform;
    public RectTransform ControllerInScreen;
    public Material m_ClearMaterial;
    public RectTransform arCanvas;
    public GameObject fingerGuide;
    public GameObject backButton;
    public GameObject scanGuide;
    public GameObject deskGuide;
}
