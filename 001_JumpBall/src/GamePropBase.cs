/*
 * Base component giving each prop an item id for inventory lookups.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GamePropBase : MonoBehaviour
{
	public string mPropId = string.Empty;
}
