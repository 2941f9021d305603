using System;
using System.Globalization;
using LitJson;
using UnityEngine;

/// <summary>
/// The signed-in user's record, as the server sends it, cached in PlayerPrefs so a start without
/// network still has it.
///
/// user_info (PlayerPrefs "user_info"): {"user_id":"10017", "user_name":"...", "avatar_url":"..."}
///   (other keys are kept but not read; user_id may also be a number).
/// user_economic_info (PlayerPrefs "user_economic_info"):
///   {"money":120, "gems":5,
///    "items":{"1103":2},                          item id -> count
///    "skins":["1","5"], "tiles":["3002"],         owned for good
///    "rentals":{"7":"2018-01-02T03:04:05Z"},      skin or tile id -> end of rental (ISO 8601, UTC)
///    "skin_ad_views":{"12":1},                    skin id -> ads watched for it
///    "remove_ads":false, "subscribed":false,
///    "lottery_cooldown_time":"2018-01-02T03:04:05Z"}
///   Missing keys read as 0, false or empty.
/// jwt_token: PlayerPrefs "jwt_token", "" when none.
/// </summary>
public class UserDao
{
    private static volatile UserDao instance;
    private static object syncRoot = new object();

    private const string PREFS_USER_INFO = "user_info";
    private const string PREFS_ECONOMIC_INFO = "user_economic_info";
    private const string PREFS_JWT = "jwt_token";
    private const string PREFS_DAY_COINS = "limiting_coins_gained";
    private const string PREFS_DAY_COINS_DAY = "limiting_coins_day";

    private JsonData _userInfo;
    private JsonData _userEconomicInfo;

    /// <summary>Raised with the coin count whenever the coins may have changed.</summary>
    public event Action<int> updateCoinEvent;

    private UserDao()
    {
    }

    public static UserDao Instance
    {
        get
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new UserDao();
                }
            }
            return instance;
        }
    }

    public JsonData UserInfo
    {
        get { return _userInfo ?? (_userInfo = Load(PREFS_USER_INFO)); }
        set { _userInfo = value; Save(PREFS_USER_INFO, value); }
    }

    public JsonData UserEconomicInfo
    {
        get { return _userEconomicInfo ?? (_userEconomicInfo = Load(PREFS_ECONOMIC_INFO)); }
        set
        {
            _userEconomicInfo = value;
            Save(PREFS_ECONOMIC_INFO, value);
            if (updateCoinEvent != null)
            {
                updateCoinEvent(MoneyInt);
            }
        }
    }

    public string JWTToken
    {
        get { return PlayerPrefs.GetString(PREFS_JWT, string.Empty); }
        set { PlayerPrefs.SetString(PREFS_JWT, value ?? string.Empty); }
    }

    /// <summary>Null while no user exists.</summary>
    public string UserId { get { return Field(UserInfo, "user_id"); } }
    public string UserName { get { return Field(UserInfo, "user_name"); } }
    public string AvatarUrl { get { return Field(UserInfo, "avatar_url"); } }

    /// <summary>Coins. Setting writes them into the economic info (and its cache).</summary>
    public int MoneyInt
    {
        get { return Int(UserEconomicInfo, "money"); }
        set
        {
            JsonData econ = UserEconomicInfo ?? new JsonData();
            econ["money"] = value;
            UserEconomicInfo = econ;
        }
    }

    public int Gems { get { return Int(UserEconomicInfo, "gems"); } }
    public bool RemovedADS { get { return Bool(UserEconomicInfo, "remove_ads"); } }
    public bool Subscribed { get { return Bool(UserEconomicInfo, "subscribed"); } }

    /// <summary>PlayerPrefs "mCrownsCoolDown", which CrownAndTreasureManager writes; "" when none.</summary>
    public string TreasureCooldown { get { return PlayerPrefs.GetString("mCrownsCoolDown", string.Empty); } }

    /// <summary>
    /// Coins gained from matches in the current day. A day starts at the time of day of the
    /// config's max_coins_one_day_last_update_time_utc_iso, and the count starts again from 0.
    /// </summary>
    public int LimitingCoinsGainedLastDay
    {
        get { return PlayerPrefs.GetString(PREFS_DAY_COINS_DAY, string.Empty) == CoinDay() ? PlayerPrefs.GetInt(PREFS_DAY_COINS, 0) : 0; }
        set
        {
            PlayerPrefs.SetString(PREFS_DAY_COINS_DAY, CoinDay());
            PlayerPrefs.SetInt(PREFS_DAY_COINS, value);
        }
    }

    public bool IsUserReachTodayMaxCoins
    {
        get { return SkinDao.Instance.MaxCoinsOneDay > 0 && LimitingCoinsGainedLastDay >= SkinDao.Instance.MaxCoinsOneDay; }
    }

    public int getItemCount(string itemId)
    {
        return Int(Member(UserEconomicInfo, "items"), itemId);
    }

    public int GetSkinAdViewCount(string skinId)
    {
        return Int(Member(UserEconomicInfo, "skin_ad_views"), skinId);
    }

    public bool hasOwnedSkin(string skinId)
    {
        return Contains(Member(UserEconomicInfo, "skins"), skinId);
    }

    public bool hasOwnedTile(string tileId)
    {
        return Contains(Member(UserEconomicInfo, "tiles"), tileId);
    }

    public bool hasOwned(string skinId)
    {
        return hasOwnedSkin(skinId);
    }

    public OwnedItemType GetOwnedItemType(string id)
    {
        if (hasOwnedSkin(id) || hasOwnedTile(id))
        {
            return OwnedItemType.Forever;
        }
        return GetRentEndTime(id) > DateTime.UtcNow ? OwnedItemType.RentTimeLimit : OwnedItemType.NotOwned;
    }

    /// <summary>End of the rental of a skin or tile in UTC; DateTime.MinValue when not rented.</summary>
    public DateTime GetRentEndTime(string id)
    {
        string end = Field(Member(UserEconomicInfo, "rentals"), id);
        DateTime time;
        if (end != null && DateTime.TryParse(end, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
        {
            return time;
        }
        return DateTime.MinValue;
    }

    /// <summary>Number of the current coin day, counted from the config's reset time.</summary>
    private static string CoinDay()
    {
        DateTime reset;
        string iso = SkinDao.Instance.MaxCoinsOneDayLastUpdateTimeUTCISO;
        if (iso == null || !DateTime.TryParse(iso.TrimEnd('Z'), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out reset))
        {
            reset = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }
        return Math.Floor((DateTime.UtcNow - reset).TotalDays).ToString(CultureInfo.InvariantCulture);
    }

    private static JsonData Load(string key)
    {
        string json = PlayerPrefs.GetString(key, string.Empty);
        return json == string.Empty ? null : JsonMapper.ToObject(json);
    }

    private static void Save(string key, JsonData value)
    {
        PlayerPrefs.SetString(key, value == null ? string.Empty : value.ToJson());
    }

    private static JsonData Member(JsonData obj, string key)
    {
        return obj != null && obj.ContainsKey(key) ? obj[key] : null;
    }

    private static string Field(JsonData obj, string key)
    {
        JsonData v = Member(obj, key);
        return v == null ? null : v.ValueAsString();
    }

    private static int Int(JsonData obj, string key)
    {
        JsonData v = Member(obj, key);
        return v == null ? 0 : v.ValueAsInt();
    }

    private static bool Bool(JsonData obj, string key)
    {
        JsonData v = Member(obj, key);
        return v != null && v.ValueAsBoolean();
    }

    private static bool Contains(JsonData array, string id)
    {
        if (array == null || !array.IsArray)
        {
            return false;
        }
        foreach (JsonData e in array.ValueAsArray())
        {
            if (e != null && e.ValueAsString() == id)
            {
                return true;
            }
        }
        return false;
    }
}
