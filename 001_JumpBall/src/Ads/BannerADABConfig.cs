/*
 * Adds a trigger probability for the opening banner to the shared config fields; base parse runs
 * first.
 */
using System;
using LitJson;
using UnityEngine;

namespace Ads
{
    public class BannerADABConfig : ADABConfig
    {
        private int triggerProb = 50;
        public BannerADABConfig()
        {
            
        }
        
        /// <summary>
        /// Has its own try, and base.parse catches its own exceptions, so TriggerProb is still read
        /// when a shared field failed.
        /// </summary>
        public void parse(JsonData d, BannerADABConfig config)
        {
            base.parse(d,config);
            try
            {
                config.TriggerProb = d["triggerProb"] != null ? d["triggerProb"].ValueAsInt() : 50;
            }
            catch (Exception ex)
            {
                Debug.Log("BannerADABConfig parse exception, " + ex.Message);
            }
        }
        
        public int TriggerProb
        {
            get { return triggerProb; }
            set { triggerProb = value; }
        }
    }
}
