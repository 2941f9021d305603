/*
 * Config for the free gift placement on the game page. It adds a gift weight, a play limit, a
 * cooldown length and a show percentage to the shared fields. Each falls back to the same value as
 * its field initializer.
 */
using System;
using LitJson;
using UnityEngine;


namespace Ads
{
    public class GameFreeMainADABConfig : ADABConfig
    {
        private int freeWeight = 1;
        /// <summary>
        /// ADSABController compares the counter with &lt;=, so 9 allows ten plays.
        /// </summary>
        private int giftFreeTimes = 9;
        private int cdSeconds = 60;
		/// <summary>
		/// Threshold for a roll of 1 to 99; 30 lets 29 rolls pass.
		/// </summary>
		private int showDownloadPercent = 30;
        public GameFreeMainADABConfig()
        {
            
        }
        
        /// <summary>
        /// Lookups run in order; if one throws, the later ones keep their initial values.
        /// </summary>
        public void parse(JsonData d,GameFreeMainADABConfig config)
        {
            base.parse(d, config);
            try
            {
                config.FreeWeight = d["freeWeight"] != null ? d["freeWeight"].ValueAsInt() : 1;
                config.GiftFreeTimes = d["giftFreeTimes"] != null ? d["giftFreeTimes"].ValueAsInt() : 9;
                config.CdSeconds = d["cdSeconds"] != null ? d["cdSeconds"].ValueAsInt() : 60;
                config.ShowDownloadPercent = d["showDownloadPercent"] != null ? d["showDownloadPercent"].ValueAsInt() : 30;
            }
            catch (Exception ex)
            {
                Debug.Log("GameFreeMainADABConfig parse exception, " + ex.Message);
            }
        }
        
        public int FreeWeight
        {
            get { return freeWeight; }
            set { freeWeight = value; }
        }
        
        public int GiftFreeTimes
        {
            get { return giftFreeTimes; }
            set { giftFreeTimes = value; }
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
