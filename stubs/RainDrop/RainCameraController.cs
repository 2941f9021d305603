// Stand-in for the Rain Drop Effect asset (RainCameraController, StaticRainBehaviour): nothing is drawn; it keeps the play state and overlay colour.
using System;
using UnityEngine;

public class RainCameraController : MonoBehaviour
{
    public bool IsPlaying { get; private set; }

    public void Play() { IsPlaying = true; }

    public void Stop() { IsPlaying = false; }

    public void StopImmidiate() { IsPlaying = false; }
}

public class StaticRainBehaviour : MonoBehaviour
{
    [Serializable]
    public class StaticRainVariables
    {
        public Color OverlayColor = Color.white;
    }

    public StaticRainVariables Variables = new StaticRainVariables();
}
