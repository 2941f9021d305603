using System;
using UnityEngine;

/// <summary>
/// A tile of the match map on this client: colour and owner as the master reports them, the flip
/// and the sink-and-recover animations, and the pickup lying on it.
/// </summary>
public class TileController : MonoBehaviour
{
    public static byte DefaultColor = 0;

    public Renderer tileRenderer;

    public Vector2 indexVector;
    public string indexVectorStr;
    public string tileSkinId;
    public bool containBox;

    public byte OwnerPlayerId { get; set; }
    public byte Color { get; private set; }

    private PickUpsGenerator pickUpsGenerator;
    private PickUpController pickUp;

    private Vector3 rotateAxis = Vector3.right;
    private Vector3 flipAxis;
    private Quaternion restRotation;
    private float flipAngle;
    private float flipDone;
    private float flipSpeed;

    private float restY;
    private float sinkY;
    private float sinkSpeed;
    private float recoverSpeed;
    private bool sinking;
    private bool recovering;

    /// <summary>
    /// The prefab carries the PickUpsGenerator that makes this tile's pickups.
    /// </summary>
    public void setupPickUps(Transform pickUpsPrefab)
    {
        pickUpsGenerator = pickUpsPrefab.GetComponent<PickUpsGenerator>();
    }

    public void setTileColor(byte color)
    {
        Color = color;
        UnityEngine.Color unityColor;
        if (GameController.Instance.UnityColorsDict != null && GameController.Instance.UnityColorsDict.TryGetValue(color, out unityColor))
        {
            tileRenderer.material.color = unityColor;
        }
    }

    public void setRotateAxis(Vector3 axis)
    {
        rotateAxis = axis;
    }

    public Vector3 getRotateAxis()
    {
        return rotateAxis;
    }

    /// <summary>
    /// Turns the tile by angle degrees about axis (tile space) in time seconds; it ends in its
    /// resting pose, which a half turn of the flat tile looks the same as.
    /// </summary>
    public void onRotate(int angle, Vector3 axis, float time)
    {
        if (flipAngle == 0)
        {
            restRotation = transform.localRotation;
        }
        flipAxis = axis.normalized;
        flipAngle = angle;
        flipDone = 0;
        flipSpeed = time > 0 ? angle / time : float.MaxValue;
    }

    /// <summary>
    /// Sinks the tile by depth in time seconds (at once for 0), then raises it back at rate units a
    /// second.
    /// </summary>
    public void chageYPositionWithRecovery(float depth, float time, float rate)
    {
        if (!sinking && !recovering)
        {
            restY = transform.localPosition.y;
        }
        sinkY = restY - depth;
        sinkSpeed = time > 0 ? depth / time : float.MaxValue;
        recoverSpeed = rate;
        sinking = true;
        recovering = false;
    }

    public void producePickUp(Vector3 localPos, int value)
    {
        removePickUp();
        pickUp = pickUpsGenerator.generatePickUp(localPos, value);
    }

    public void removePickUp()
    {
        if (pickUp != null)
        {
            Destroy(pickUp.gameObject);
            pickUp = null;
        }
    }

    void Update()
    {
        if (flipAngle != 0)
        {
            flipDone = Mathf.Min(flipDone + flipSpeed * Time.deltaTime, flipAngle);
            float half = flipDone * Mathf.Deg2Rad / 2;
            float sin = (float)Math.Sin(half);
            transform.localRotation = restRotation * new Quaternion(flipAxis.x * sin, flipAxis.y * sin, flipAxis.z * sin, (float)Math.Cos(half));
            if (flipDone >= flipAngle)
            {
                transform.localRotation = restRotation;
                flipAngle = 0;
            }
        }
        if (sinking || recovering)
        {
            Vector3 position = transform.localPosition;
            float target = sinking ? sinkY : restY;
            float step = (sinking ? sinkSpeed : recoverSpeed) * Time.deltaTime;
            position.y = Mathf.Abs(target - position.y) <= step ? target : position.y + Math.Sign(target - position.y) * step;
            transform.localPosition = position;
            if (position.y == target)
            {
                recovering = sinking;
                sinking = false;
            }
        }
    }
}
