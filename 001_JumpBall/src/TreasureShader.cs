/*
 * Declares a MonoBehaviour whose constructor and Start, Awake and Update callbacks all have empty
 * bodies.
 */
using UnityEngine;

public class TreasureShader : MonoBehaviour
{
    public TreasureShader()
    {

    }

    void Start()
    {

    }

    void Awake()
    { 

    }

    void Update()
    {
        
    }

}
