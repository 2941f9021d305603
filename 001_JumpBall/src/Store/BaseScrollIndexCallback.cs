/*
 * Base class for store scroll items. It sends click and wear analytics events built on a shared
 * report dictionary. It also declares virtual hooks that return null or do nothing until a
 * subclass overrides them.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Store {
	public class BaseScrollIndexCallback : MonoBehaviour
	{
		public BaseScrollIndexCallback ()
		{

		}

		protected void reportItemClick(int t, string id) {
            DortevoReport.Send(EventTag.CLICk_ITEM_SHOP, genReportItemBase(t, id));

        }

		public static void reportItemWear(int t, string id, int rare) {
            var dic = genReportItemBase(t, id);
            dic["L"] = rare;
            DortevoReport.Send(EventTag.WEAR_ITEM_SHOP, dic);
        }

        private static Dictionary<string, object> genReportItemBase(int t, string id) {
            Dictionary<string, object> dic = EventRepotController.getUnRelateGameReportDicBase();
            dic["T"] = t;
            dic["I"] = id;
            return dic;
        }

		/// <summary>
		/// NewGuideIndexController needs at least six images from this method and does nothing if
		/// it gets fewer.
		/// </summary>
		public virtual Image[] getRareBackgrounds()
		{
            return null;
        }

        public virtual BaseEntry getCurEntry()
        {
            return null;
        }

        public virtual void alignButton(){
			return;
		}
	}
}
