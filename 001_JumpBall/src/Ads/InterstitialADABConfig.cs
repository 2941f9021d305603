/*
 * Config for the back-to-main interstitial: adds a leader rank limit and a cooldown length to the
 * shared fields.
 */
using System;
using LitJson;
using UnityEngine;

namespace Ads
{
    public class InterstitialADABConfig : ADABConfig
    {
        private int rank = 5;
        private long cdSeconds = 540L;
        public InterstitialADABConfig()
        {
            
        }
        
        public void parse(JsonData d,InterstitialADABConfig config)
        {
            base.parse(d, config);
            try
            {
                // Read from "leaderRank"; ADSABController shows the ad only for ranks strictly
                // below it.
                config.Rank = d["leaderRank"] != null ? d["leaderRank"].ValueAsInt() : 5;
                // A long, read with ValueAsLong and compared directly with the difference between
                // two DateUtil timestamps.
                config.CdSeconds = d["cdSeconds"] != null ? d["cdSeconds"].ValueAsLong() : 540L;
            }
            catch (Exception ex)
            {
                Debug.Log("InterstitialADABConfig parse exception, " + ex.Message);
            }
            
        }
        
        public int Rank
        {
            get { return rank; }
            set { rank = value; }
        }
        
        public long CdSeconds
        {
            get { return cdSeconds; }
            set { cdSeconds = value; }
        }
    }
}
