/*
 * Decides whether each ad placement may show. It combines A/B configs fetched from PolyADSDK,
 * daily play counters and cooldown timestamps kept in PlayerPrefs, the guide state and the
 * removed-ads flag. Every query except getGameFreeMainAdPlayTimeToday first calls initAbtConfig,
 * which resets the daily counters once per day and rebuilds the static config objects from the SDK
 * strings. When a placement has no config, most queries use fixed limits instead. ADSHelper writes
 * the cooldown timestamps through the set methods just before it shows an ad, and the queries read
 * them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Polymer;
using LitJson;

namespace Ads
{
    public class ADSABController
    {
        /// <summary>
        /// PlayerPrefs keys for per-day counters; initAbtConfig zeroes all five in its daily reset.
        /// </summary>
        public static string CHECKING_AD_PLAY_TIME = "uCheckingAdPlayTimes";
        public static string GAME_FREE_MAIN_AD_PLAY_TIME = "uGameFreeMainAdPlayTimes";
        public static string GAME_TREASURE_STORE_AD_PLAY_TIME = "uGameTreasureStoreAdPlayTimes";
        public static string DAY_FREE_GIFT_REQ_TIMES = "uDayFreeGiftReqTimes";
        public static string GAME_OFFLINE_REBORN_AD_PLAY_TIME = "uGameOfflineRebornAdPlayTimes";

        /// <summary>
        /// Bookkeeping for the daily reset: a 0/1 flag saying the counters were cleared, and the
        /// DateTime.Now string written at that moment.
        /// </summary>
        private static string CLRED_AD_PLAY_TIME_TODAY = "uClredAdPlayTimesToday";
		private static string CLR_AD_PLAY_TIMESTAMP = "uClrAdPlayTimestamp";

		/// <summary>
		/// Keys for stored cooldown timestamps. ADSHelper also compares its adType argument with
		/// these strings to choose which timestamp to record. The daily reset leaves them
		/// untouched.
		/// </summary>
		public  static string BACK_MAIN_AD_CD_TIME = "uBackMainADCdTime";
        public static string GAME_OFFLINE_REBORN_AD_CD_TIME = "uGameOfflineRebornADCdTime";
        public static string GIFT_FREE_MAIN_AD_CD_TIME = "uGiftFreeMainADCdTime";

        /// <summary>
        /// Private, so it is reached only through getInstance; the constructor hands the user id
        /// and current guide state to the SDK's A/B setup.
        /// </summary>
        private ADSABController() {
			PolyADSDK.initAbtConfigJson(UserDao.Instance.UserId, DoneGuide, 0, String.Empty, String.Empty, -1, null);
        }

		private static ADSABController instance;
		private bool mDoneGuide = true;

		/// <summary>
		/// Asks UserManager when it exists, otherwise falls back to mDoneGuide, which is
		/// initialised to true.
		/// </summary>
		public bool DoneGuide {
			get {
				return UserManager.Instance != null ? UserManager.Instance.CheckIfBeginnersFinshed () : mDoneGuide;
			}
		}

        /// <summary>
        /// Returns null until ADSHelper.sInited is set and UserDao has a non-empty user id; once
        /// created, the same instance is returned every time.
        /// </summary>
        public static ADSABController getInstance() {
			if (ADSHelper.sInited && instance == null && !String.IsNullOrEmpty(UserDao.Instance.UserId)) {
				instance = new ADSABController ();
            }
            return instance;
        }

        /// <summary>
        /// Static and shared by all callers. Each stays null until the SDK returns a non-empty
        /// string for its tag; after that, later initAbtConfig calls replace it but never clear it.
        /// </summary>
        private static VideoADABConfig sVideoADABConfig;
        private static BannerADABConfig sOpenMainADABConfig;
        private static InterstitialADABConfig sBackMainADABConfig;

        private static GameFreeMainADABConfig sGameFreeMainADABConfig;
        
        private static GameTreasureStoreADABConfig sGameTreasureStoreADABConfig;
        
        private static GameOfflineRebornADABConfig sGameOfflineRebornADABConfig;
        
        /// <summary>
        /// Keyed by the int value of MODEL_AD_MAP, 1 to 4.
        /// </summary>
        private static Dictionary<int,GameReviveStoreADABConfig> sGameReviveStoreADABConfig;

        /// <summary>
        /// Runs on nearly every query: first the daily counter reset, then one fetch-and-parse per
        /// placement. JsonMapper.ToObject sits outside any try, so a malformed string throws out of
        /// this method and out of the query that called it.
        /// </summary>
        public void initAbtConfig()
        {
            string lastPlayTimestampStr = PlayerPrefs.GetString(CLR_AD_PLAY_TIMESTAMP, String.Empty);
            // Only its Hour, 5, is used below.
            DateTime today5 = new DateTime(DateTime.Now.Year,DateTime.Now.Month,DateTime.Now.Day,5,0,0,0);
            // DateTime.TryParse uses the current culture, matching the DateTime.Now.ToString() that
            // wrote the value on the same device. A value that no longer parses counts as MinValue.
            DateTime lastPlayTimeStamp;
            if (String.IsNullOrEmpty(lastPlayTimestampStr) || !DateTime.TryParse(lastPlayTimestampStr, out lastPlayTimeStamp))
            {
                lastPlayTimeStamp = DateTime.MinValue;
            }
            bool hasClearedAdsToday = PlayerPrefs.GetInt(CLRED_AD_PLAY_TIME_TODAY, 0) == 1;

            // Clears the flag once the stored reset date is before today. hasClearedAdsToday was
            // read before this, so the current call still skips the reset below and a later call
            // performs it.
            if(lastPlayTimeStamp.Date < DateTime.Now.Date && hasClearedAdsToday)
            {
                PlayerPrefs.SetInt(CLRED_AD_PLAY_TIME_TODAY, 0);
            }

            // Hour must exceed 5, so resets happen from 06:00 on; at 05:59 Hour is 5 and nothing
            // changes. Example: last reset yesterday at 22:00; a call today at 06:10 clears the
            // flag above, and the next call zeroes the counters, sets the flag and stores the new
            // time.
            if(DateTime.Now.Hour > today5.Hour && !hasClearedAdsToday)
            {
                PlayerPrefs.SetInt(CHECKING_AD_PLAY_TIME, 0);
                PlayerPrefs.SetInt(GAME_OFFLINE_REBORN_AD_PLAY_TIME, 0);
                PlayerPrefs.SetInt(GAME_FREE_MAIN_AD_PLAY_TIME, 0);
                PlayerPrefs.SetInt(GAME_TREASURE_STORE_AD_PLAY_TIME, 0);
                PlayerPrefs.SetInt(CLRED_AD_PLAY_TIME_TODAY, 1);
                PlayerPrefs.SetInt(DAY_FREE_GIFT_REQ_TIMES, 0);
                PlayerPrefs.SetString(CLR_AD_PLAY_TIMESTAMP, DateTime.Now.ToString());
            }
            
            //获取视频奖励激励AB配置
            string videoAdConfigStr = PolyADSDK.getAbtConfig(EventTag.BNOUS_REWARD_AD);
            if (!String.IsNullOrEmpty(videoAdConfigStr))
            {
                JsonData videoConfigJ = JsonMapper.ToObject(videoAdConfigStr);
                sVideoADABConfig = new VideoADABConfig();
                sVideoADABConfig.parse(videoConfigJ, sVideoADABConfig);
            }
            
            //获取首页banner广告AB配置
            string openMainAdConfigStr = PolyADSDK.getAbtConfig(EventTag.JB_OPEN_MAIN);
            if (!String.IsNullOrEmpty(openMainAdConfigStr))
            {
                JsonData openMainAdConfigJ = JsonMapper.ToObject(openMainAdConfigStr);
                sOpenMainADABConfig  = new BannerADABConfig();
                sOpenMainADABConfig.parse(openMainAdConfigJ, sOpenMainADABConfig);
            }
            
            //获取回首页插屏广告AB配置
            string backMainAdConfigStr = PolyADSDK.getAbtConfig(EventTag.JB_BACK_MAIN);
            if (!String.IsNullOrEmpty(backMainAdConfigStr))
            {
                JsonData backMainAdConfigJ = JsonMapper.ToObject(backMainAdConfigStr);
                sBackMainADABConfig = new InterstitialADABConfig();
                sBackMainADABConfig.parse(backMainAdConfigJ, sBackMainADABConfig);
            }
            
            //获取游戏页免费插屏礼品广告AB配置
            string gameFreeMainAdConfigStr = PolyADSDK.getAbtConfig(EventTag.GAME_FREE_MAIN);
            if (!String.IsNullOrEmpty(gameFreeMainAdConfigStr))
            {
                JsonData gfMainAdConfigJ = JsonMapper.ToObject(gameFreeMainAdConfigStr);
                sGameFreeMainADABConfig = new GameFreeMainADABConfig();
                sGameFreeMainADABConfig.parse(gfMainAdConfigJ, sGameFreeMainADABConfig);
            }
            
            //获取寻宝商店宝箱免费刷新视频插屏层AB配置
            string gameTreasureStoreConifgStr = PolyADSDK.getAbtConfig(EventTag.GAME_TREASURE_STORE);
            if (!String.IsNullOrEmpty(gameTreasureStoreConifgStr))
            {
                JsonData treasureConfigJ = JsonMapper.ToObject(gameTreasureStoreConifgStr);
                sGameTreasureStoreADABConfig = new GameTreasureStoreADABConfig();
                sGameTreasureStoreADABConfig.parse(treasureConfigJ, sGameTreasureStoreADABConfig);
            }
            
            //获取离线金币复活视频插屏层AB配置
            string offlineRebornConfigStr = PolyADSDK.getAbtConfig(EventTag.OFFLINE_GAME_REBORN);
            if (!String.IsNullOrEmpty(offlineRebornConfigStr))
            {
                JsonData offlineRebornConfigJ = JsonMapper.ToObject(offlineRebornConfigStr);
                sGameOfflineRebornADABConfig = new GameOfflineRebornADABConfig();
                sGameOfflineRebornADABConfig.parse(offlineRebornConfigJ, sGameOfflineRebornADABConfig);
            }
            
            //获取游戏页复活商店视频AB配置
            string gameReviveStoreConifgStr = PolyADSDK.getAbtConfig(EventTag.GAME_REVICE_STORE);
            
            UnityEngine.Debug.Log("GameReviveStoreADABConfig = " + gameReviveStoreConifgStr);
            if (!String.IsNullOrEmpty(gameReviveStoreConifgStr))
            {
                UnityEngine.Debug.Log("Start parse GameReviveStoreADABConfig");
                JsonData reviceStoreConfigJ = JsonMapper.ToObject(gameReviveStoreConifgStr);
                // A new dictionary is built on every pass, so entries from an earlier call are
                // dropped. If parsing throws midway, only the models handled so far remain.
                sGameReviveStoreADABConfig = new Dictionary<int,GameReviveStoreADABConfig>();
                
                try
                {
                    // Per-model status map keyed by the model number as a string, for example
                    // {"1":1,"3":0}.
                    JsonData reviveStoreAllConfigJ = reviceStoreConfigJ["modelTypeStatus"];
                    foreach(MODEL_AD_MAP modelTpye in Enum.GetValues(typeof(MODEL_AD_MAP)))
                    {
                        GameReviveStoreADABConfig boostAdConfigBase = new GameReviveStoreADABConfig();
                        // Every model gets the same shared fields from the top-level object; only
                        // ModelTpye and Status differ between entries.
                        boostAdConfigBase.parse(reviceStoreConfigJ, boostAdConfigBase);
                        boostAdConfigBase.ModelTpye = (int)modelTpye;
                        string tyepStr = boostAdConfigBase.ModelTpye.ToString();
                        // A model missing from the map keeps Status 0, which blocks its ad. With
                        // {"1":1,"3":0}, only OFFLINE ends up with Status 1.
                        if(reviveStoreAllConfigJ != null && reviveStoreAllConfigJ[tyepStr] != null)
                        {
                            boostAdConfigBase.Status = reviveStoreAllConfigJ[tyepStr].ValueAsInt();
                        }
                        
                        
                        if(sGameReviveStoreADABConfig.ContainsKey(boostAdConfigBase.ModelTpye))
                        {
                            sGameReviveStoreADABConfig[boostAdConfigBase.ModelTpye] = boostAdConfigBase;
                        }
                        else
                        {
                            sGameReviveStoreADABConfig.Add(boostAdConfigBase.ModelTpye, boostAdConfigBase);
                        }
                        UnityEngine.Debug.Log("GameReviveStoreADABConfig parse model = " + tyepStr + ",after parsed status = " + boostAdConfigBase.Status);
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("GameReviveStoreADABConfig parse exception, " + ex.Message);
                }
                
                
            }
        }
        
        /// <summary>
        /// Requires a loaded reward ad. Without config, the counter only has to be below 5. With
        /// config, Open must be 1, a roll from Random.Range(1, 100), which yields 1 to 99, must
        /// fall below OpenWindow, and the counter must be under MaxTimes. With the default of 30,
        /// rolls 1 to 29 pass, 29 out of 99.
        /// </summary>
        public bool shouldShowRewardAd(int rank)
        {
            initAbtConfig();
            if(!ADSHelper.getInstance().isRewardAdsReady())
            {
                return false;
            }
            if (sVideoADABConfig == null)
            {
                return PlayerPrefs.GetInt(CHECKING_AD_PLAY_TIME, 0) < 5;
            }
            return sVideoADABConfig.Open == 1 &&
                UnityEngine.Random.Range(1, 100) < sVideoADABConfig.OpenWindow &&
                PlayerPrefs.GetInt(CHECKING_AD_PLAY_TIME, 0) < sVideoADABConfig.MaxTimes;
        }
        
        /// <summary>
        /// Returns false when there is no config, after ads were removed, or before the guide is
        /// done. Otherwise it needs Open 1, a rank below Rank (default 5, so ranks up to 4), and no
        /// active cooldown.
        /// </summary>
        public bool shoudBackMainAd(int rank)
        {
			initAbtConfig ();
			if (sBackMainADABConfig == null || UserDao.Instance.RemovedADS || !DoneGuide) {
				return false;
			}
			long currentTimestamp = DateUtil.getTimeStamp (true, true);
			long lastTimePlayTimestamp = 0;
			// A missing or unparsable value gives 0. isInCD holds while the gap is at most
			// CdSeconds: with 540, a gap of 540 still blocks and 541 allows.
			long.TryParse (PlayerPrefs.GetString (BACK_MAIN_AD_CD_TIME, "0"), out lastTimePlayTimestamp);
			bool isInCD = currentTimestamp - lastTimePlayTimestamp <= sBackMainADABConfig.CdSeconds;
            
			return sBackMainADABConfig.Open == 1 && rank < sBackMainADABConfig.Rank && !isInCD;
        }
        
        /// <summary>
        /// The three setters store the current DateUtil timestamp as a decimal string, which the
        /// matching query reads back with long.TryParse. ADSHelper calls them right before showing
        /// the ad.
        /// </summary>
        public void setBackMainAdPlayTimestamp()
        {
            PlayerPrefs.SetString(BACK_MAIN_AD_CD_TIME, DateUtil.getTimeStamp(true, true)+"");
        }
        
        public void setGameOfflineRebornAdPlayTimestamp()
        {
            PlayerPrefs.SetString(GAME_OFFLINE_REBORN_AD_CD_TIME, DateUtil.getTimeStamp(true, true)+"");
        }
        
        public void setGiftFreeMainAdPlaytimestamp()
        {
            PlayerPrefs.SetString(GIFT_FREE_MAIN_AD_CD_TIME, DateUtil.getTimeStamp(true, true)+"");
        }

        /// <summary>
        /// Can only be true when isOpenApp is set. Then Open must be 1 and a roll of 1 to 99 must
        /// fall below TriggerProb; the default of 50 passes 49 of 99 rolls. No config, removed ads
        /// or an unfinished guide return false.
        /// </summary>
        public bool shouldShowOpenMainAd(bool isOpenApp)
        {
			initAbtConfig();
            Debug.Log("ADSABController shouldShowOpenMainAd() => sOpenMainADABConfig == null = " + (sOpenMainADABConfig == null) +", UserDao.Instance.RemovedADS = " + UserDao.Instance.RemovedADS + ", DoneGuide = " + DoneGuide);
			if (sOpenMainADABConfig == null || UserDao.Instance.RemovedADS || !DoneGuide) {
				return false;
			}
			bool res = isOpenApp && sOpenMainADABConfig.Open == 1 &&
                           UnityEngine.Random.Range(1, 100) < sOpenMainADABConfig.TriggerProb;
            
            Debug.Log("ADSABController shouldShowOpenMainAd() => res = " + res 
                      +", isOpenApp = " +isOpenApp 
                      +", sOpenMainADABConfig.Open = " + sOpenMainADABConfig.Open
                      +", sOpenMainADABConfig.TriggerProb = " + sOpenMainADABConfig.TriggerProb);
            return res;
        }

        /// <summary>
        /// Needs a loaded reward ad. The counter test uses &lt;=, so the no-config limit of 9
        /// allows counts 0 to 9, ten plays, and GiftFreeTimes works the same way. With config,
        /// Open, the ShowDownloadPercent roll and the gift cooldown must also pass, and the roll is
        /// skipped when Open is not 1.
        /// </summary>
        public bool shouldShowGameFreeMainAd()
        {
            initAbtConfig();
            if(!ADSHelper.getInstance().isRewardAdsReady())
            {
                return false;
            }
            if (sGameFreeMainADABConfig == null)
            {
                return PlayerPrefs.GetInt(GAME_FREE_MAIN_AD_PLAY_TIME, 0) <= 9;
            }
			long currentTimestamp = DateUtil.getTimeStamp (true, true);
			long lastTimePlayTimestamp = 0;
			long.TryParse (PlayerPrefs.GetString (GIFT_FREE_MAIN_AD_CD_TIME, "0"), out lastTimePlayTimestamp);
			bool isInCD = currentTimestamp - lastTimePlayTimestamp <= sGameFreeMainADABConfig.CdSeconds;

            return sGameFreeMainADABConfig.Open == 1 &&
                           UnityEngine.Random.Range(1, 100) < sGameFreeMainADABConfig.ShowDownloadPercent &&
                           PlayerPrefs.GetInt(GAME_FREE_MAIN_AD_PLAY_TIME, 0) <= sGameFreeMainADABConfig.GiftFreeTimes
				&& !isInCD;
        }
        
        /// <summary>
        /// Weight 1 when no config was parsed.
        /// </summary>
        public int getGameFreeMainAdGiftWeight()
        {
            initAbtConfig();
            if(sGameFreeMainADABConfig == null)
            {
                return 1;
            }
            return sGameFreeMainADABConfig.FreeWeight;
        }
        
        /// <summary>
        /// Reads the counter without calling initAbtConfig, so it never triggers the daily reset.
        /// </summary>
        public int getGameFreeMainAdPlayTimeToday()
        {
            return PlayerPrefs.GetInt(GAME_FREE_MAIN_AD_PLAY_TIME, 0);
        }
        
        
        /// <summary>
        /// The int values serve as the dictionary keys and, as strings, as the keys of
        /// modelTypeStatus.
        /// </summary>
        public enum MODEL_AD_MAP
        {
            OFFLINE = 1,
            ONLINE = 2,
            VS_FRIENDS = 3,
            AR = 4
        }
        /// <summary>
        /// Checks guide, config presence and removed ads, then Open and the per-model Status.
        /// Unlike the reward queries, it does not ask whether a reward ad is loaded.
        /// </summary>
        public bool shouldShowGameReviveAd(MODEL_AD_MAP model)
        {
            int modelType = (int)model;
            initAbtConfig();
            if(!DoneGuide  || sGameReviveStoreADABConfig == null || !sGameReviveStoreADABConfig.ContainsKey(modelType) || UserDao.Instance.RemovedADS)
            {
                return false;
            }
            return sGameReviveStoreADABConfig[modelType].Open == 1 && sGameReviveStoreADABConfig[modelType].Status == 1;
        }

        /// <summary>
        /// Needs a loaded reward ad, Open 1 and the counter below TreasureFreeTimes; without config
        /// the limit is 5. No roll or cooldown applies here.
        /// </summary>
        public bool shouldShowGameTreasureStoreAd()
        {
            initAbtConfig();
            if(!ADSHelper.getInstance().isRewardAdsReady())
            {
                return false;
            }
            if (sGameTreasureStoreADABConfig == null)
            {
                return PlayerPrefs.GetInt(GAME_TREASURE_STORE_AD_PLAY_TIME, 0) < 5;
            }
            return sGameTreasureStoreADABConfig.Open == 1 && PlayerPrefs.GetInt(GAME_TREASURE_STORE_AD_PLAY_TIME, 0) < sGameTreasureStoreADABConfig.TreasureFreeTimes;

        }
        
        /// <summary>
        /// Limit minus plays so far, not clamped: with a limit of 5 and 7 plays it returns -2.
        /// </summary>
        public int getGTSAdLeftTimes()
        {
            initAbtConfig();
            int hasPlayTimes = PlayerPrefs.GetInt(GAME_TREASURE_STORE_AD_PLAY_TIME, 0);
            if(sGameTreasureStoreADABConfig == null)
            {
                return 5 - hasPlayTimes;
            }
            
            return sGameTreasureStoreADABConfig.TreasureFreeTimes - hasPlayTimes;
        }

        /// <summary>
        /// The cooldown is computed before the null check, using 60 when no config exists. Without
        /// config, the roll must fall below 30 (29 of 99), there must be fewer than 10 plays, and
        /// the cooldown must be over. With config, Open, Percent and MaxTimes take those places. No
        /// reward-ready or guide check applies.
        /// </summary>
        public bool shouldShowGameOfflineRebornAd()
        {
            initAbtConfig();
			if (UserDao.Instance.RemovedADS) {
				return false;
			}
			long currentTimestamp = DateUtil.getTimeStamp (true, true);
			long lastTimePlayTimestamp = 0;
			long.TryParse (PlayerPrefs.GetString (GAME_OFFLINE_REBORN_AD_CD_TIME, "0"), out lastTimePlayTimestamp);
			bool isInCD = currentTimestamp - lastTimePlayTimestamp <= (sGameOfflineRebornADABConfig != null ? sGameOfflineRebornADABConfig.CdSeconds : 60);
            if(sGameOfflineRebornADABConfig == null)
            {
				return UnityEngine.Random.Range(1, 100) < 30 && PlayerPrefs.GetInt(GAME_OFFLINE_REBORN_AD_PLAY_TIME, 0) < 10 && !isInCD;
            }
            
            return sGameOfflineRebornADABConfig.Open == 1 &&
                UnityEngine.Random.Range(1, 100) < sGameOfflineRebornADABConfig.Percent &&
                PlayerPrefs.GetInt(GAME_OFFLINE_REBORN_AD_PLAY_TIME, 0) < sGameOfflineRebornADABConfig.MaxTimes && !isInCD;
        }
    }
}
