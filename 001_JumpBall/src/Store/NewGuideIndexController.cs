/*
 * Highlights the rarity frame for the store item currently shown, reading the frame images and the
 * current entry from the linked scroll item.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Store
{
	public class NewGuideIndexController: MonoBehaviour
	{
		public BaseScrollIndexCallback mBaseScrollIndexCallback;
		public NewGuideIndexController() 
		{
		
		}


		public void newGuideHighLight()
		{
			Image[] items = mBaseScrollIndexCallback.getRareBackgrounds ();
			// Returns without doing anything when the hook is not overridden and gives null, or
			// when it gives fewer than six frames.
			if (items == null || items.Length < 6) {
		        return;
			}
			// Indices 1, 3 and 5 match rarities 0, 1 and 2, and indices 0, 2 and 4 are always
			// hidden. For example, rare 1 shows only items[3], and a rarity outside 0 to 2 hides
			// all six.
			var curEntry = mBaseScrollIndexCallback.getCurEntry ();
			if (curEntry == null) {
                return;
			}

			// 3个稀有度对应的选中框，只显示选中的框
			var rare = curEntry.Rare;
			(items [0]).gameObject.SetActive (false);
			(items [1]).gameObject.SetActive (rare == 0);
			(items [2]).gameObject.SetActive (false);
			(items [3]).gameObject.SetActive (rare == 1);
			(items [4]).gameObject.SetActive (false);
			(items [5]).gameObject.SetActive (rare == 2);
		}

   
	}
}
