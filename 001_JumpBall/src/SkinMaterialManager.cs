/*
 * Exposes the most recently awakened instance statically. In Start it registers the first assigned
 * material under key "40", so the dictionary stays empty until then.
 */
using System.Collections.Generic;
using JumpBall;
using JumpBall.MasterClientShare;
using UnityEngine;

public class SkinMaterialManager : MonoBehaviour
{
    public static SkinMaterialManager instance;
    public List<Material> materials;
    public Dictionary<string, Material> skinMaterialsDic = new Dictionary<string, Material>();

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        skinMaterialsDic.Add("40", materials[0]);
    }
}
