/*
 * Per-model revive-store config: parse fills only the shared fields, while ADSABController sets
 * ModelTpye and Status for each model.
 */
using LitJson;

namespace Ads
{
    public class GameReviveStoreADABConfig : ADABConfig
    {
        

        public GameReviveStoreADABConfig()
        {
            
        }
        
        public void parse(JsonData d, GameReviveStoreADABConfig config)
        {
            base.parse(d, config);
        }
        /// <summary>
        /// Stays 0 unless the model's entry sets it; ADSABController shows the ad only at 1.
        /// </summary>
        private int status = 0;
        private int modelTpye = 1;

        public int ModelTpye
        {
            get { return modelTpye; }
            set { modelTpye = value; }
        }

        public int Status
        {
            get { return status; }
            set { status = value; }
        }
    }
}
