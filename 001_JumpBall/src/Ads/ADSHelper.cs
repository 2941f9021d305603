/*
 * Wraps PolyADSDK for this game: a lazily built singleton sets up the SDK, forwards ad event
 * callbacks and shows reward, interstitial and banner ads. Its constructor sets sInited, which
 * ADSABController.getInstance needs, so getInstance builds the helper first and only then asks for
 * the controller. Before a reward or interstitial ad is shown, adType is matched against
 * ADSABController's cooldown keys to record the matching timestamp.
 */
using System;
using Polymer;

namespace Ads
{
    public class ADSHelper
    {
        /// <summary>
        /// Initialises the SDK, calls loadAvidlyAdsByManual and passes the app identifier to it;
        /// sInited is set last, after those calls return.
        /// </summary>
        private ADSHelper()
        {
            PolyADSDK.initPolyAdSDK(0);
            PolyADSDK.loadAvidlyAdsByManual();
            UnityEngine.Debug.LogFormat("PackageName:{0}", UnityEngine.Application.identifier);
            PolyADSDK.setManifestPackageName(UnityEngine.Application.identifier);
            sInited=true;
        }
        
        private void showRewardDebugView()
        {
            PolyADSDK.showRewardDebugView();
        }
        
        private static ADSHelper instance = null;
        /// <summary>
        /// Each handler is kept in a static field here and also assigned to the matching PolyADSDK
        /// field. The reward ones are private; the interstitial and banner ones are public.
        /// </summary>
        private static System.Action<string, string> AvidlyRewardDidOpenCallback = null;
        private static System.Action<string, string> AvidlyRewardDidClickCallback = null;
        private static System.Action<string, string> AvidlyRewardDidCloseCallback = null;
        private static System.Action<string, string> AvidlyRewardDidGivenCallback = null;
        private static System.Action<string, string> AvidlyRewardDidAbandonCallback = null;
        public static System.Action<string, string> AvidlyInterstitialDidShowCallback = null;
        public static System.Action<string, string> AvidlyInterstitialDidCloseCallback = null;
        public static System.Action<string, string> AvidlyInterstitialDidClickCallback = null;
        public static System.Action<string, string> AvidlyBannerDidShowCallback = null;
        public static System.Action<string, string> AvidlyBannerDidClickCallback = null;
        public static System.Action<string, string> AvidlyBannerDidRemoveCallback = null;

        
        /// <summary>
        /// Set only by the constructor; ADSABController.getInstance returns null while it is false.
        /// </summary>
        public static bool sInited;
        
        /// <summary>
        /// ADSABController.getInstance is called only when the helper is first made. If no user id
        /// exists at that moment, the controller is created by a later call to its own getInstance.
        /// </summary>
        public static ADSHelper getInstance()
        {
            if(instance == null)
            {
                instance = new ADSHelper();
                ADSABController.getInstance();
            }
            return instance;
        }
        
        private LoadingPopup mLoadingPopup;
        
        /// <summary>
        /// Each add method replaces the earlier handler rather than adding to it, and returns the
        /// singleton so calls can be chained.
        /// </summary>
        public ADSHelper addAvidlyRewardDidOpenCallback(Action<string, string> actionForSdkRewardDidOpen)
        {
            AvidlyRewardDidOpenCallback = actionForSdkRewardDidOpen;
            PolyADSDK.AvidlyRewardDidOpenCallback = AvidlyRewardDidOpenCallback;
            return instance;
        }
        
        public ADSHelper addAvidlyRewardDidClickCallback(Action<string, string> actionForSdkRewardDidClick)
        {
            AvidlyRewardDidClickCallback = actionForSdkRewardDidClick;
            PolyADSDK.AvidlyRewardDidClickCallback = AvidlyRewardDidClickCallback;
            return instance;
        }
        
        public ADSHelper addAvidlyRewardDidCloseCallback(Action<string, string> actionForSdkRewardDidClose)
        {
            AvidlyRewardDidCloseCallback = actionForSdkRewardDidClose;
            PolyADSDK.AvidlyRewardDidCloseCallback = AvidlyRewardDidCloseCallback;
            return instance;
        }
        
        public ADSHelper addAvidlyRewardDidGivenCallback(Action<string, string> actionForSdkRewardDidGiven)
        {
            AvidlyRewardDidGivenCallback = actionForSdkRewardDidGiven;
            PolyADSDK.AvidlyRewardDidGivenCallback = AvidlyRewardDidGivenCallback;
            return instance;
        }
        
        public ADSHelper addAvidlyRewardDidAbandonCallback(Action<string, string> actionForSdkRewardDidAbandon)
        {
            AvidlyRewardDidAbandonCallback = actionForSdkRewardDidAbandon;
            PolyADSDK.AvidlyRewardDidAbandonCallback = AvidlyRewardDidAbandonCallback;
            return instance;
        }

        public ADSHelper addAvidlyInterstitialDidShowCallback(Action<string, string> actionForInterstitialDidShow)
        {
            AvidlyInterstitialDidShowCallback = actionForInterstitialDidShow;
            PolyADSDK.AvidlyInterstitialDidShowCallback = AvidlyInterstitialDidShowCallback;
            return instance;
        }

        public ADSHelper addAvidlyInterstitialDidCloseCallback(
            Action<string, string> actionForInterstitialDidCloseCallback)
        {
            AvidlyInterstitialDidCloseCallback = actionForInterstitialDidCloseCallback;
            PolyADSDK.AvidlyInterstitialDidCloseCallback = AvidlyInterstitialDidCloseCallback;
            return instance;
        }

        public ADSHelper addAvidlyInterstitialDidClickCallback(
            Action<string, string> actionForInterstitialDidClickCallback)
        {
            AvidlyInterstitialDidClickCallback = actionForInterstitialDidClickCallback;
            PolyADSDK.AvidlyInterstitialDidClickCallback = AvidlyInterstitialDidClickCallback;
            return instance;
        }
        
        public ADSHelper addAvidlyBannerDidShowCallback(Action<string, string> actionForBannerDidShowCallback)
        {
            AvidlyBannerDidShowCallback = actionForBannerDidShowCallback;
            PolyADSDK.AvidlyBannerDidShowCallback = AvidlyBannerDidShowCallback;
            return instance;
        }
        
        public ADSHelper addAvidlyBannerDidClickCallback(Action<string, string> actionForBannerDidClickCallback)
        {
            AvidlyBannerDidClickCallback = actionForBannerDidClickCallback;
            PolyADSDK.AvidlyBannerDidClickCallback = AvidlyBannerDidClickCallback;
            return instance;
        }
        
        public ADSHelper addAvidlyBannerDidRemoveCallback(Action<string, string> actionForBannerDidRemoveCallback)
        {
            AvidlyBannerDidRemoveCallback = actionForBannerDidRemoveCallback;
            PolyADSDK.AvidlyBannerDidRemoveCallback = AvidlyBannerDidRemoveCallback;
            return instance;
        }

        private string mCpCustomId;
        /// <summary>
        /// Does nothing when no reward ad is loaded, not even record the cooldown. The gift
        /// cooldown stamp is written only when adType equals GIFT_FREE_MAIN_AD_CD_TIME, and before
        /// the SDK shows the ad.
        /// </summary>
        public ADSHelper showRewardAd(string cpCustomId, string adType = "")
        {
            mCpCustomId = cpCustomId;
            if (isRewardAdsReady())
            {
                if(!String.IsNullOrEmpty(adType) && adType.Equals(ADSABController.GIFT_FREE_MAIN_AD_CD_TIME))
                {
                    ADSABController.getInstance().setGiftFreeMainAdPlaytimestamp();
                }
                PolyADSDK.showRewardAd(mCpCustomId);
            }
            return instance;
        }
        
        private void loadRewardAdSuccess(string cpCustomId,string msg)
        {
        }
        
        /// <summary>
        /// Closes the held loading popup if there is one and shows the localised network error
        /// alert.
        /// </summary>
        private void loadRewardAdFail(string cpCustomId,string msg)
        {
            if(mLoadingPopup != null)
            {
                mLoadingPopup.CloseThisPopup();
            }
            PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^MSG_NET_ERR"), null);
        }
        
        private string mInterstitialCpCustomId;
        /// <summary>
        /// If the interstitial is not ready, it only registers load callbacks and shows nothing.
        /// When ready, it records the back-main or offline-reborn cooldown stamp chosen by adType,
        /// shows the ad, starts UserManager's cooldown and sends an AD_SHOW event.
        /// </summary>
        public ADSHelper showInterstitialAd(string cpCustomId, string adType="")
        {
            mInterstitialCpCustomId = cpCustomId;
            if(!PolyADSDK.isInterstitialReady(mInterstitialCpCustomId))
            {
                PolyADSDK.setIntersitialLoadCallback(cpCustomId, this.loadInterstitialAdSuccess, this.loadInterstitialAdFail);
            }
            else
            {
				if (!String.IsNullOrEmpty (adType)) {
					if (adType.Equals (ADSABController.BACK_MAIN_AD_CD_TIME)) {
						ADSABController.getInstance ().setBackMainAdPlayTimestamp ();
					} else if (adType.Equals (ADSABController.GAME_OFFLINE_REBORN_AD_CD_TIME)) {
						ADSABController.getInstance ().setGameOfflineRebornAdPlayTimestamp ();
					}
				}
				PolyADSDK.showIntersitialAd (mInterstitialCpCustomId);
                UserManager.Instance.goIntoCooldown();
                // Starts from the shared report fields, then sets fixed S and R entries before
                // sending.
                System.Collections.Generic.Dictionary<string, object> customPair = EventRepotController.getUnRelateGameReportDicBase();

                customPair["S"] = 3;
                customPair["R"] = 0;
                DortevoReport.Send(EventTag.AD_SHOW,customPair);
            }
            return instance;
        }
        
        private void loadInterstitialAdSuccess(string cpCustomId,string msg)
        {
        }
        
        private void loadInterstitialAdFail(string cpCustomId,string msg)
        {
        }
        
        private string mBannerCpCustomIdTop;
        private string mBannerCpCustomIdBottom;
        /// <summary>
        /// Top and bottom banners keep separate ids, so showing one position leaves the other's id
        /// in place.
        /// </summary>
        public ADSHelper showBannerAd(string cpCustomId, bool top = true)
        {
            if(top)
            {
                mBannerCpCustomIdTop = cpCustomId;
                PolyADSDK.showBannerAdAtTop(mBannerCpCustomIdTop);
            }
            else
            {
                mBannerCpCustomIdBottom = cpCustomId;
                PolyADSDK.showBannerAdAtBottom(mBannerCpCustomIdBottom);
            }
            return instance;
        }
        
        /// <summary>
        /// ADSABController uses this as the first gate for the reward, free gift and treasure store
        /// placements.
        /// </summary>
        public bool isRewardAdsReady()
        {
            return PolyADSDK.isRewardReady();
        }
    }
}
