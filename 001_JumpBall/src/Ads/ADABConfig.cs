/*
 * Holds the fields every ad A/B config shares (open flag, type, ttl, desc, play limit) and fills
 * them from a LitJson object. Each subclass in this folder calls parse here first and then reads
 * its own keys. A value not found in the JSON falls back to a default chosen in parse.
 */
using System;
using LitJson;
using UnityEngine;


namespace Ads
{
    public class ADABConfig
    {
        private string type;
        private int ttl;
        private string desc;
        private int open = 1;
        private int maxTimes = 5;

        public ADABConfig()
        {
            
        }
        

        /// <summary>
        /// Writes into config, not this, so callers pass the object itself. The lookups run in
        /// order, and if one throws, the catch logs it. Fields after that point keep their earlier
        /// values, for example the initializer maxTimes 5 instead of parse's fallback of 10.
        /// </summary>
        public void parse(JsonData d, ADABConfig config)
        {
            try
            {
                Debug.Log("d to json : " + d.ToJson() + "    "+ d);
                Debug.Log("d->open : " + d["open"]);
                // A missing open key gives 1 in a development build and 0 otherwise, and
                // ADSABController only shows an ad when Open is 1.
                config.Open = d.ValueAsObject().ContainsKey("open") ? d["open"].ValueAsInt() : Debug.isDebugBuild?1:0;
                Debug.Log("d->open : finished");
                config.Type = d["type"] != null ? d["type"].ValueAsString() : "video";
                config.Ttl = d["ttl"] != null ? d["ttl"].ValueAsInt() : 900;
                config.Desc = d["desc"] != null ? d["desc"].ValueAsString() : String.Empty;
                config.MaxTimes = d["maxTimes"] != null ? d["maxTimes"].ValueAsInt() : 10;
                Debug.Log("d : finished");
            }
            catch (Exception ex)
            {
                Debug.Log("ADABConfig parse exception, " + ex.Message);
            }
            
        }

        public int Open
        {
            get { return open; }
            set { open = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public int Ttl
        {
            get { return ttl; }
            set { ttl = value; }
        }

        public string Desc
        {
            get { return desc; }
            set { desc = value; }
        }
        
        public int MaxTimes
        {
            get { return maxTimes; }
            set { maxTimes = value; }
        }
    }
}
