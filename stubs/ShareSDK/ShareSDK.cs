// Stand-in for ShareSDK for Unity (cn.sharesdk.unity3d): WeChat and QQ log in as one stand-in account per platform and call the handlers back at once; nothing leaves this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    public enum PlatformType { WeChat = 22, QQ = 24 }

    public enum ResponseState { Begin, Success, Fail, Cancel }

    public class ShareSDK : MonoBehaviour
    {
        public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);

        [NonSerialized] public EventHandler authHandler;
        [NonSerialized] public EventHandler showUserHandler;

        static readonly Dictionary<PlatformType, string> tokens = new Dictionary<PlatformType, string>();
        static int reqCounter;

        static string OpenId(PlatformType type)
        {
            return type == PlatformType.WeChat ? "oStandInWeChat000000000000001" : "5A5D1E0000000000000000000000QQ01";
        }

        public int Authorize(PlatformType platform)
        {
            int req = ++reqCounter;
            var bytes = new byte[16];
            RandomNumberGenerator.Fill(bytes);
            tokens[platform] = Convert.ToHexString(bytes);
            var data = new Hashtable { { "access_token", tokens[platform] }, { "openid", OpenId(platform) }, { "expires_in", 7200 } };
            Debug.Log("[ShareSDK stand-in] " + platform + " authorized as the stand-in account");
            // The handler runs before Authorize returns, so it gets a reqID the caller has not yet
            // received. The real SDK answers later, once the platform's login completes.
            if (authHandler != null) authHandler(req, ResponseState.Success, platform, data);
            return req;
        }

        public int GetUserInfo(PlatformType platform)
        {
            if (!IsAuthorized(platform)) Authorize(platform);
            int req = ++reqCounter;
            var data = new Hashtable { { "openid", OpenId(platform) }, { "nickname", "Stand-in " + platform } };
            if (platform == PlatformType.WeChat) data["headimgurl"] = "https://thirdwx.qlogo.cn/mmopen/standin/132";
            else data["figureurl_qq_2"] = "https://thirdqq.qlogo.cn/standin/100";
            if (showUserHandler != null) showUserHandler(req, ResponseState.Success, platform, data);
            return req;
        }

        public bool IsAuthorized(PlatformType platform) { return tokens.ContainsKey(platform); }

        public void CancelAuthorize(PlatformType platform)
        {
            tokens.Remove(platform);
            Debug.Log("[ShareSDK stand-in] " + platform + " authorization cancelled");
        }
    }
}
