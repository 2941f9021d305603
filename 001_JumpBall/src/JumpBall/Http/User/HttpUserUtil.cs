using System;
using System.Collections.Generic;
using BestHTTP;
using LitJson;
using UnityEngine;

namespace JumpBall.Http.User
{
    /// <summary>The account a create call made; Token is its JWT.</summary>
    public class HttpUserObject
    {
        public string Token;
    }

    /// <summary>
    /// User calls on the active RestApi shard.
    /// </summary>
    public class HttpUserUtil : MonoBehaviour
    {
        /// <summary>
        /// Creates the account under this nickname: PUT /users when no user is signed in (a status 0
        /// reply with user_info, user_economic_info and jwt_token becomes the signed-in user), else
        /// POST /users/{id}, which gives the signed-in account the name (the reply is its user_info).
        /// A taken name comes back as 409 with error_code 1001.
        /// </summary>
        public void RequestCreateUser(string name, Action<HttpUserObject> ok, Action<HttpRequestError> fail)
        {
            if (RestApi.RestApi.Instance == null)
            {
                fail(new HttpRequestError(0, 0));
                return;
            }
            bool signedIn = UserDao.Instance.JWTToken != string.Empty && UserDao.Instance.UserId != null;
            JsonData body = new JsonData();
            if (!signedIn)
            {
                body["platform"] = "android";
            }
            body["user_name"] = name;
            HTTPRequest request = null;
            request = RestApi.RestApi.Instance.Request(signedIn ? HTTPMethods.Post : HTTPMethods.Put, signedIn ? "/users/" + UserDao.Instance.UserId : "/users", signedIn, body.ToJson(), delegate (bool isOK, JsonData data, Dictionary<string, object> pass) {
                if (isOK && data != null && signedIn)
                {
                    UserDao.Instance.UserInfo = data;
                    ok(new HttpUserObject { Token = UserDao.Instance.JWTToken });
                }
                else if (isOK && data != null && data["status"] != null && data["status"].ValueAsInt() == 0)
                {
                    UserDao.Instance.UserInfo = data["user_info"];
                    UserDao.Instance.UserEconomicInfo = data["user_economic_info"];
                    UserDao.Instance.JWTToken = data["jwt_token"].ValueAsString();
                    ok(new HttpUserObject { Token = UserDao.Instance.JWTToken });
                }
                else
                {
                    int responseCode = request.Response != null ? request.Response.StatusCode : 0;
                    int errorCode = data != null && data["error_code"] != null ? data["error_code"].ValueAsInt() : 0;
                    fail(new HttpRequestError(responseCode, errorCode));
                }
            });
        }
    }
}
