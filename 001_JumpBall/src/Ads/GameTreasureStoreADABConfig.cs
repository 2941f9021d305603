/*
 * Config for the treasure store free refresh, adding a free-play limit, a cooldown and a show
 * percentage, each falling back to its initializer value. ADSABController uses TreasureFreeTimes
 * as the daily limit and to count the plays left.
 */
using System;
using LitJson;
using UnityEngine;


namespace Ads
{
    public class GameTreasureStoreADABConfig : ADABConfig
    {
        private int treasureFreeTimes = 5;
        private int cdSeconds = 60;
		private int showDownloadPercent = 30;
        

        public GameTreasureStoreADABConfig()
        {
            
        }
        
        /// <summary>
        /// Base parse runs first and handles its own errors. A failure among these lookups leaves
        /// the later fields at their initial values.
        /// </summary>
        public void parse(JsonData d, GameTreasureStoreADABConfig config)
        {
            base.parse(d, config);
            try
            {
                config.TreasureFreeTimes = d["treasureFreeTimes"] != null ? d["treasureFreeTimes"].ValueAsInt() : 5;
                config.CdSeconds = d["cdSeconds"] != null ? d["cdSeconds"].ValueAsInt() : 60;
                config.ShowDownloadPercent = d["showDownloadPercent"] != null ? d["showDownloadPercent"].ValueAsInt() : 30;
            }
            catch (Exception ex)
            {
                Debug.Log("GameTreasureStoreADABConfig parse exception, " + ex.Message);
            }
        }
        
        public int TreasureFreeTimes
        {
            get { return treasureFreeTimes; }
            set { treasureFreeTimes = value; }
        }
        
        public int CdSeconds
        {
            get { return cdSeconds; }
            set { cdSeconds = value; }
        }
        
        public int ShowDownloadPercent
        {
            get { return showDownloadPercent; }
            set { showDownloadPercent = value; }
        }
    }
}
