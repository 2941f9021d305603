/*
 * Config for the offline revive ad: adds a cooldown length and a show percentage to the shared
 * fields.
 */
using System;
using LitJson;
using UnityEngine;

namespace Ads
{
    public class GameOfflineRebornADABConfig : ADABConfig
    {
        private int cdSeconds = 60;
        private int percent = 30;

        public GameOfflineRebornADABConfig()
        {
            
        }
        
        public void parse(JsonData d,GameOfflineRebornADABConfig config)
        {
            base.parse(d, config);
            try
            {
                config.CdSeconds = d["cdSeconds"] != null ? d["cdSeconds"].ValueAsInt() : 60;
                // Read from the key "precent", so the remote config must use that spelling; the
                // default of 30 passes 29 of 99 rolls.
                config.Percent = d["precent"] != null ? d["precent"].ValueAsInt() : 30;
            }
            catch (Exception ex)
            {
                Debug.Log("GameOfflineRebornADABConfig parse exception, " + ex.Message);
            }
        }
        
        
        public int CdSeconds
        {
            get { return cdSeconds; }
            set { cdSeconds = value; }
        }
        
        public int Percent
        {
            get { return percent; }
            set { percent = value; }
        }
    }
}
