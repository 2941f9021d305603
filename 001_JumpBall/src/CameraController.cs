using UnityEngine;

/// <summary>
/// On the match camera: shakes for `shake` seconds by up to `shakeAmount`, and once
/// showEndAnimation is set pulls back 1.5 up and 1.5 away over 2 s.
/// </summary>
public class CameraController : MonoBehaviour
{
    public bool showEndAnimation;
    public float shake;
    public float shakeAmount;

    private Vector3 shakeOffset;
    private bool endStarted;
    private Vector3 endPosition;

    void LateUpdate()
    {
        transform.localPosition -= shakeOffset;
        shakeOffset = Vector3.zero;
        if (showEndAnimation)
        {
            if (!endStarted)
            {
                endStarted = true;
                endPosition = transform.localPosition + new Vector3(0f, 1.5f, -1.5f);
            }
            // sqrt(1.5² + 1.5²) covered in 2 s.
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, endPosition, 1.0607f * Time.deltaTime);
        }
        if (shake > 0)
        {
            shake -= Time.deltaTime;
            shakeOffset = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * shakeAmount;
            transform.localPosition += shakeOffset;
        }
    }
}
