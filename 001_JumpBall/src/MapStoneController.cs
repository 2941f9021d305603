/*
 * Gives a stone object a random colour from a fixed palette when it starts and lets it be hidden
 * by deactivating it.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapStoneController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last stone to wake holds the slot.
    /// </summary>
    public static MapStoneController Instance = null;

    static List<string> ColorArray = new List<string>()
    {
        "ff7372",
        "f97f3e",
        "ffe15e",
        "84f15d",
        "3ccef2",
        "53f0e2",
        "b48bfc",
        "ed74e3",
        "fd964d",
        "51a2fd",
        "4ad545",
        "17d5ae",
        "4f75ec",
        "e5b455",
        "ff8caf",
        "ffacdc",
        "eb87fa",
        "c77c5b"
    };

    // Use this for initialization
    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Random.Range with int bounds excludes the maximum, so this picks index 1 up to Count - 1
        // and never entry 0.
        int index = UnityEngine.Random.Range(1, ColorArray.Count);
        if (!com.talrevex.mekuru.GameUtils.UIVersion.Equals("spring"))
        {
            // Outside that UI version only the first two entries (0 or 1) can be chosen.
            index = UnityEngine.Random.Range(0, 2);
        }
        Color c;
        // The palette holds bare hex digits, so "#" is prefixed for the parser; its success result
        // is not checked.
        ColorUtility.TryParseHtmlString("#" + ColorArray[index], out c);
        // Reading .material gives this renderer its own material copy, so other stones keep their
        // colours.
        GetComponent<Renderer>().material.color = c;
    }

    // Update is called once per frame
    private void Update()
    {
    }

    public void Hidden()
    {
        gameObject.SetActive(false);
    }
}
