/*
 * Starts the cloud animation by setting the animator's "out" integer to 1.
 */
using UnityEngine;

public class cloudtest : MonoBehaviour
{
	public Animator cloudAnimator;

	public void playCloud ()
	{
		cloudAnimator.SetInteger ("out", 1);
	}
}
