/*
 * On Start, makes the attached LoopScrollRect fill in its cells.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SG
{
	[RequireComponent(typeof(LoopScrollRect))]
	[DisallowMultipleComponent]
	public class InitOnStart : MonoBehaviour
	{
	
		void Start ()
		{
			GetComponent<LoopScrollRect>().RefillCells();
		}
	}
}
