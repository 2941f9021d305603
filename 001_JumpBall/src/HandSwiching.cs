using UnityEngine;

/// <summary>
/// The beginner guide's pointing hand: it shows at a position and bobs there until stopped.
/// </summary>
public class HandSwiching : MonoBehaviour
{
    /// <summary>
    /// How far the hand moves up and back, and the seconds one way takes.
    /// </summary>
    public float swing = 20f;
    public float period = 0.5f;

    private Vector3 mStart;
    private bool mAnimating = false;

    public void SetupPositionToStart(Vector3 position)
    {
        mStart = position;
        transform.position = position;
        gameObject.SetActive(true);
        mAnimating = true;
    }

    public void StopAnimating()
    {
        mAnimating = false;
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (mAnimating)
        {
            // A triangle wave from 0 to 1 and back.
            float t = Mathf.Abs((Time.time / period) % 2f - 1f);
            transform.position = mStart + new Vector3(0f, (1f - t) * swing, 0f);
        }
    }
}
