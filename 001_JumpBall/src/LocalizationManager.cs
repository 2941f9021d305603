/*
 * An empty component: Start and Update do nothing.
 */
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    void Start ()
    {

    }

    void Update ()
    {
	
    }
}
