/*
 * Config for the bonus reward video: adds the open window that ADSABController uses as a
 * percentage gate.
 */
using System;
using LitJson;
using UnityEngine;

namespace Ads
{
    public class VideoADABConfig : ADABConfig
    {
        private int openWindow = 30;
        public VideoADABConfig()
        {
            
        }
        
        public void parse(JsonData d,VideoADABConfig config)
        {
            base.parse(d, config);
            try
            {
                // ADSABController rolls 1 to 99 and needs a value below this, so 30 passes 29
                // rolls.
                config.OpenWindow = d["openWindow"] != null ? d["openWindow"].ValueAsInt() : 30;
            }
            catch (Exception ex)
            {
                Debug.Log("BannerADABConfig parse exception, " + ex.Message);
            }
            
        }
        
        public int OpenWindow
        {
            get { return openWindow; }
            set { openWindow = value; }
        }
    }
}
