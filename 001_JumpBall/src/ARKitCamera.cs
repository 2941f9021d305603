/*
 * Keeps the local player's ball findable on the AR screen and runs a short spotlight effect on it.
 * Each frame, Update checks the player. When the ball leaves the central box of the viewport,
 * UpdateSelfArrow pins an arrow to the matching screen edge. LightOnlyOnMe dims the main light,
 * attaches a spot effect under the player's model, and after three seconds hands over to a
 * coroutine. That coroutine waits until the ball is back in view, then fades the light to the
 * values recorded in Start. Awake must build the arrow before any of the lazy RectTransform
 * getters are read.
 */
using UnityEngine;
using System.Collections;
using JumpBall.MasterClientShare;

using UnityEngine.UI;

public class ARKitCamera : MonoBehaviour {

    /// <summary>
    /// Set in Awake; the last instance to wake replaces any earlier one.
    /// </summary>
    public static ARKitCamera Instance = null;

    public Light mainLight;
    public GameObject spotEffectPrefabs;
    public GameObject rebornEffectPrefabs;
    public Camera MainCamera;
    public GameObject uiCanvas;
    /// <summary>
    /// Captured in Start together with defaultIntensity so restoreDefaultLight can put the main
    /// light back.
    /// </summary>
    private int defaultCullingMask;
    private Image crownImage;
    private Image arrowImage;

    /// <summary>
    /// Arrow UI instance, created once in Awake and then shown or hidden by UpdateSelfArrow.
    /// </summary>
    private GameObject ballArrowInst;
    public GameObject ballArrowPrefab;
    private RectTransform _canvasRect;
    /// <summary>
    /// Each lazy getter looks up its component on first access and caches it. ballRect and
    /// crownRect depend on Awake having created ballArrowInst and found crownImage.
    /// </summary>
    protected RectTransform canvasRect {
        get {
            if (_canvasRect == null) {
                _canvasRect = uiCanvas.GetComponent<RectTransform> ();
            }
            return _canvasRect;
        }
    }

    private RectTransform _crownRect;
    protected RectTransform crownRect {
        get {
            if (_crownRect == null) {
                _crownRect = crownImage.GetComponent<RectTransform> ();
            }
            return _crownRect;
        }
    }
    private GameObject _ballArrows;
    /// <summary>
    /// Found by the "BallArrows" tag, and Awake parents the arrow under it, so an object with that
    /// tag must exist when Awake runs.
    /// </summary>
    protected GameObject ballArrows {
        get {
            if (_ballArrows == null) {
                _ballArrows = GameObject.FindGameObjectWithTag ("BallArrows");
            }
            return _ballArrows;
        }
    }
    private RectTransform _ballRect;
    protected RectTransform ballRect {
        get {
            if (_ballRect == null) {
                _ballRect = ballArrowInst.GetComponent<RectTransform> ();
            }
            return _ballRect;
        }
    }
    private float defaultIntensity;
    private Light _effectLight;

    private void Awake()
    {
        Instance = this;
        ballArrowInst = Instantiate (ballArrowPrefab, ballArrows.transform) as GameObject;
        // Child images are matched by exact object name. Other names are ignored, and a name that
        // is not found leaves its field null.
        Image[] arrows = ballArrowInst.GetComponentsInChildren<Image> ();
        foreach (Image image in arrows) {
            switch (image.gameObject.name) {
            case "ArrowImage":
                arrowImage = image;
                break;
            case "CrownImage":
                crownImage = image;
                crownImage.gameObject.SetActive (false);
                break;
            }
        }
        // The crown and then the whole arrow start hidden until UpdateSelfArrow finds the ball
        // outside the view box.
        ballArrowInst.SetActive (false);
    }

    void Start()
    {
        defaultCullingMask = mainLight.cullingMask;
        defaultIntensity = mainLight.intensity;
    }

    private GameObject effectGameObject;
    private GameObject effectParentGameObject;
    private Coroutine timer;

    /// <summary>
    /// Does nothing until MyPlayer exists and is active.
    /// </summary>
    void Update()
    {
        GameObject player = GameController.Instance.MyPlayer;
        if (player != null && player.GetActive()) {
            UpdateSelfArrow ();
            Light playerLight = effectLight;
            if (playerLight != null) {
                // The light range follows the ball's size. For example, localScale.x 0.5 and
                // GetScaleRate() 2 give 8 × 0.5 × 2 = 8.
                playerLight.range = 8f * GameController.Instance.MyPlayer.transform.localScale.x * GameController.Instance.GetScaleRate ();
            }
        }
    }
    /// <summary>
    /// Returns null while the effect has not been built or its parent is hidden; otherwise it finds
    /// the child Light once and caches it.
    /// </summary>
    private Light effectLight{

        get{

            if (effectParentGameObject == null) {
                return null;
            }
            if (!effectParentGameObject.GetActive ()) {
                return null;
            }
            if (null == _effectLight) {
                _effectLight = effectGameObject.GetComponentInChildren<Light> ();
            }
            return _effectLight;
        }
    }
    public void LightOnlyOnMe()
    {
        if (!enabled) {
            return;
        }
        // The off-screen arrow is hidden while the spotlight runs; restoreDefaultLight calls
        // SetSelfArrow at the end.
        GameController.Instance.HideSelfArrow ();
        if (timer != null) {
            restoreDefaultLight ();
            StopCoroutine (timer);
        }

        // restoreDefaultLight fades upward from this value.
        mainLight.intensity = 0.1f;
        // The effect hierarchy is built once under the player's model and later reused by
        // reactivating its parent. The parent keeps unit scale and zero offset, so the effect's
        // 1.5 scale and rotation apply relative to the model.
        if (effectParentGameObject == null) {
            effectParentGameObject = new GameObject ();
            effectParentGameObject.transform.SetParent (GameController.Instance.MyPlayerMove.mModel.transform);
            effectParentGameObject.transform.localScale = new Vector3 (1, 1, 1);
            effectParentGameObject.transform.localPosition = new Vector3 (0, 0, 0);

            effectGameObject = Instantiate (spotEffectPrefabs)as GameObject;
            effectGameObject.transform.SetParent (effectParentGameObject.transform);
            effectGameObject.transform.localScale = new Vector3 (1.5f, 1.5f, 1.5f);
            effectGameObject.transform.localPosition = new Vector3 (0, 0, 0);
            effectGameObject.transform.localEulerAngles = new Vector3 (-90, 15, 15);
        } else
            effectParentGameObject.SetActive (true);


        Debug.LogErrorFormat ("-------------------:{0}", mainLight.intensity);
        // Scheduled by method name, so RestoreDefaultLight must keep that exact name; it runs
        // after 3 seconds.
        Invoke ("RestoreDefaultLight", 3f);
    }

    /// <summary>
    /// Polls once a second until the ball is in view, then waits 1.5 s more and runs the fade
    /// inside this coroutine by yielding the nested iterator. If the ball never returns, polling
    /// continues and the light stays dim.
    /// </summary>
    private IEnumerator JudgeRestoreDefaultLight()
    {

        while (true) {
            if (JudgeMyBallIsInView ()) {
                yield return new WaitForSeconds (1.5f);
                yield return restoreDefaultLight ();
                break;
            } else
                yield return new WaitForSeconds (1f);
        }
    }
    private void RestoreDefaultLight()
    {
        // Kept in timer so a later LightOnlyOnMe can stop it.
        timer = StartCoroutine (JudgeRestoreDefaultLight ());
    }
    /// <summary>
    /// In view means inside the box from 0.15 to 0.85 on both viewport axes and in front of the
    /// camera (z ≥ 0). A ball at viewport (0.9, 0.5) counts as out of view even though it is on
    /// screen.
    /// </summary>
    private bool JudgeMyBallIsInView()
    {
        Vector3 viewportPoint = MainCamera.WorldToViewportPoint (GameController.Instance.MyPlayer.transform.position);
        return viewportPoint.x >= 0.15 && viewportPoint.y >= 0.15 && viewportPoint.x <= 0.85 && viewportPoint.y <= 0.85 && viewportPoint.z >= 0;
    }
    private IEnumerator restoreDefaultLight()
    {

        GameController.Instance.SetSelfArrow ();
        mainLight.cullingMask = defaultCullingMask;
        // The step per second is the whole gap, so the fade takes about one second. From 0.1 to a
        // default of 1, distance is 0.9 and each frame adds 0.9 × deltaTime.
        float distance = defaultIntensity - mainLight.intensity;

        while (mainLight.intensity < defaultIntensity) {
            mainLight.intensity += distance * Time.deltaTime;

            yield return null;
        }
        // Snaps to the exact default, since the last step usually overshoots.
        mainLight.intensity = defaultIntensity;
        // Hiding the parent makes effectLight return null, so Update stops resizing the light.
        effectParentGameObject.SetActive (false);
    }

    protected void UpdateSelfArrow()
    {
        if (JudgeMyBallIsInView () && ballArrowInst != null) {
            ballArrowInst.SetActive (false);
        } else {
            Vector3 viewportPoint = MainCamera.WorldToViewportPoint (GameController.Instance.MyPlayer.transform.position);
            // Direction from the viewport centre; z is kept but plays no part in choosing the
            // edge.
            Vector3 dir = new Vector3 (viewportPoint.x - 0.5f, viewportPoint.y - 0.5f, viewportPoint.z);
            // Edges of the box relative to its centre: x runs from minX −0.5 to maxX +0.5.
            // halfWindowSizeX is used as the top y (+0.5) and halfWindowSizeY as the bottom y
            // (−0.5).
            float halfWindowSizeX = 0.5f;
            float halfWindowSizeY = -(0.5f);
            float minX = -(0.5f);
            float maxX = 0.5f;

            Vector3 borderPoint = Vector3.zero;

            Vector2 recVector = Vector2.zero;
            Vector2 recLeft = new Vector2 (-0f, 0.5f);
            Vector2 recRight = new Vector2 (1f, 0.5f);
            Vector2 recTop = new Vector2 (0.5f, 0.5f);
            Vector2 recBottom = new Vector2 (0f, 0.5f);

            // crownAngle marks the edge chosen: 0 left, 180 right, 90 top, −90 bottom.
            float crownAngle = 0;
            // Near-zero components are handled first, so the slope tests below never divide by a
            // tiny value.
            if (Mathf.Abs (dir.x) < 0.001) {
                if (dir.y < 0) {
                    borderPoint = new Vector3 (0, halfWindowSizeY);
                    recVector = recBottom;
                    crownAngle = -90;
                } else {
                    borderPoint = new Vector3 (0, halfWindowSizeX);
                    recVector = recTop;
                    crownAngle = 90;
                }
            } else if (Mathf.Abs (dir.y) < 0.001) {
                if (dir.x < 0) {
                    borderPoint = new Vector3 (minX, 0);
                    recVector = recLeft;
                    crownAngle = 0;
                } else {
                    borderPoint = new Vector3 (maxX, 0);
                    recVector = recRight;
                    crownAngle = 180;
                }
            } else {
                // Each test scales the slope to one edge and keeps that edge only if the hit lies
                // on the direction's side and within the box. Example: viewport (−0.2, 0.7) gives
                // dir (−0.7, 0.2), and tempY = 0.2 / −0.7 × −0.5 ≈ 0.143 passes. The arrow
                // therefore goes on the left edge at (−0.5, 0.143).
                float tempY = dir.y / dir.x * minX;
                float tempX;
                if (tempY * dir.y >= 0 && tempY >= halfWindowSizeY && tempY <= halfWindowSizeX) {
                    borderPoint = new Vector3 (minX, tempY);
                    recVector = recLeft;
                    crownAngle = 0;
                } else if ((tempY = dir.y / dir.x * maxX) * dir.y >= 0 && tempY >= halfWindowSizeY && tempY <= halfWindowSizeX) {
                    borderPoint = new Vector3 (maxX, tempY);
                    recVector = recRight;
                    crownAngle = 180;
                } else if ((tempX = dir.x / dir.y * halfWindowSizeX) * dir.x >= 0 && tempX >= minX && tempX <= maxX) {
                    borderPoint = new Vector3 (tempX, halfWindowSizeX);
                    recVector = recTop;
                    crownAngle = 90;
                } else if ((tempX = dir.x / dir.y * halfWindowSizeY) * dir.x >= 0 && tempX >= minX && tempX <= maxX) {
                    borderPoint = new Vector3 (tempX, halfWindowSizeY);
                    recVector = recBottom;
                    crownAngle = -90;
                }
            }
            // Shifts back to 0..1 viewport coordinates. If no branch matched, borderPoint is still
            // zero and the arrow sits at the centre.
            Vector3 screenPosition = new Vector3 (borderPoint.x + 0.5f, borderPoint.y + 0.5f, 0f);
            Vector2 anchorPoint = ViewportToCanvasAnchorPoint (screenPosition);
            ballRect.anchoredPosition = anchorPoint;
            // The arrow root turns by −crownAngle while the crown turns by +crownAngle, so the
            // crown's turn counteracts its parent's.
            ballRect.localRotation = Quaternion.Euler (0, 0, -crownAngle);
            arrowImage.color = Color.yellow;

            crownRect.localRotation = Quaternion.Euler (0, 0, crownAngle);

            ballArrowInst.SetActive (true);

        }
    }

    /// <summary>
    /// Maps 0..1 viewport coordinates to offsets from the canvas centre. Example: (0, 0.643) on a
    /// 1080 × 1920 canvas gives (0 − 540, 1234.6 − 960) ≈ (−540, 274.6).
    /// </summary>
    private Vector2 ViewportToCanvasAnchorPoint(Vector3 viewportPosition)
    {
        Vector2 temp = new Vector2 (viewportPosition.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
                                   viewportPosition.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);
        return temp;
    }
}
