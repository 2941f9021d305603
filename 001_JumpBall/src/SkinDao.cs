/*
 * A singleton that caches the skin, tile, item, crown and game-prop catalogs built from
 * ConfigDao.Instance.Skins. LoadSkins clears every list and lookup and rebuilds them. It builds
 * the skill map first, because skin, tile and item parsing all resolve skills through it. It then
 * marks the current skin and tile using PlayerPrefs and ownership from UserDao, and finally sorts
 * items by tab. Callers read the lists and maps afterwards. If parsing fails, bundled config data
 * is swapped in for the next load.
 */
using System;
using System.Collections.Generic;
using LitJson;
using BestHTTP;

public class SkinDao
{
	/// <summary>
	/// Marked volatile so that a thread passing the unlocked null check in Instance sees a fully
	/// constructed object.
	/// </summary>
	private static volatile SkinDao instance;
	private static object syncRoot = new Object();

	/// <summary>
	/// This default stays in place if the config read below stops before reaching this key.
	/// </summary>
	private int _viewAdMinusLotteryCooldownSeconds = 4800; // 4800s == 80min ~= 1h20min
	public int ViewAdMinusLotteryCooldownSeconds { get { return _viewAdMinusLotteryCooldownSeconds; } }

	private int _lotteryCooldownSeconds = 0;
	public int LotteryCooldownSeconds { get { return _lotteryCooldownSeconds; } }

	long _nextUpdateAvailableItemsMsTime = 0;
	public long NextUpdateAvailableItemsMsTime { get { return _nextUpdateAvailableItemsMsTime; } }

	string _nextUpdateAvailableItemsUTCISO;
	public string NextUpdateAvailableItemsUTCISO { 
		get { return _nextUpdateAvailableItemsUTCISO; } 
	}

	string _maxCoinsOneDayLastUpdateTimeUTCISO;
	public string MaxCoinsOneDayLastUpdateTimeUTCISO { get { return _maxCoinsOneDayLastUpdateTimeUTCISO; } }

	int _maxCoinsOneDay;
	public int MaxCoinsOneDay { get { return _maxCoinsOneDay; } }

	/// <summary>
	/// Maps an id to the entry's position in mSkinEntries, counting from 0 in parse order.
	/// </summary>
	Dictionary<string, int> mSkinEntryDic = new Dictionary<string, int>();
	public Dictionary<string, int> SkinEntryDic { get { return mSkinEntryDic; } }

	Dictionary<string, int> mTileEntryDic = new Dictionary<string, int>();
	public Dictionary<string, int> TileEntryDic { get { return mTileEntryDic; } }

	Dictionary<string, int> mItemEntryDic = new Dictionary<string, int>();
	public Dictionary<string, int> ItemEntryDic { get { return mItemEntryDic; } }

	Dictionary<string, int> mCrownEntryDic = new Dictionary<string, int>();
	public Dictionary<string, int> CrownEntryDic { get { return mCrownEntryDic; } }


	Dictionary<string, int> mItemGamePropDic = new Dictionary<string, int>();
	public Dictionary<string, int> ItemGamePropDic { get { return mItemGamePropDic; } }

	List<SkinEntry> mSkinEntries = new List<SkinEntry>();
	public List<SkinEntry> SkinEntries { get { return mSkinEntries; } }

	List<TileEntry> mTileEntries = new List<TileEntry>();
	public List<TileEntry> TileEntries { get { return mTileEntries; } }

	List<ItemEntry> mItemEntries = new List<ItemEntry>();
	public List<ItemEntry> ItemEntries { get { return mItemEntries; } }

	List<ItemEntry> mCrownEntries = new List<ItemEntry>();
	public List<ItemEntry> CrownEntries { get { return mCrownEntries; } }

	List<ItemEntry> mGamePropEntries = new List<ItemEntry>();
	public List<ItemEntry> GamePropEntries { get { return mGamePropEntries; } }

	Dictionary<string, SkinEntry> mIdToSkinEntreisDic = new Dictionary<string, SkinEntry> ();
	public Dictionary<string, SkinEntry> IdToSkinEntreisDic { get { return mIdToSkinEntreisDic; } }

	Dictionary<string, TileEntry> mIdToTileEntreisDic = new Dictionary<string, TileEntry> ();
	public Dictionary<string, TileEntry> IdToTileEntreisDic { get { return mIdToTileEntreisDic; } }

	Dictionary<string, ItemEntry> mIdToItemEntreisDic = new Dictionary<string, ItemEntry> ();
	public Dictionary<string, ItemEntry> IdToItemEntreisDic { get { return mIdToItemEntreisDic; } }

	/// <summary>
	/// Holds every crown, including the ones that are filtered out of mCrownEntries and
	/// mCrownEntryDic.
	/// </summary>
	Dictionary<string, ItemEntry> mIdToCrownEntreisDic = new Dictionary<string, ItemEntry> ();
	public Dictionary<string, ItemEntry> IdToCrownEntreisDic { get { return mIdToCrownEntreisDic; } }

	Dictionary<string, ItemEntry> mIdToGamePropEntreisDic = new Dictionary<string, ItemEntry> ();
	public Dictionary<string, ItemEntry> IdToToGamePropEntreisDic { get { return mIdToGamePropEntreisDic; } }

	Dictionary<string, SkillEntry> mIdToSkillEntreisDic = new Dictionary<string, SkillEntry> ();
	public Dictionary<string, SkillEntry> IdToSkllEntreisDic { get { return mIdToSkillEntreisDic; } }


	private JsonData mSkinJsonData = null;

	private SkinDao ()
	{
	}

	/// <summary>
	/// Double-checked locking: the outer check skips the lock once the instance exists, and the
	/// inner check stops two threads that both saw null from each creating one.
	/// </summary>
	public static SkinDao Instance
	{
		get 
		{
			if (instance == null) 
			{
				lock (syncRoot) 
				{
					if (instance == null)
						instance = new SkinDao();
				}
			}

			return instance;
		}
	}

	/// <summary>
	/// ConfigDao.Instance.Skins must be set before this runs. The method may write the chosen skin
	/// and tile ids back to PlayerPrefs.
	/// </summary>
	public void LoadSkins()
	{
		try {

			string skinId = UnityEngine.PlayerPrefs.GetString (CartoonMenuController.PREFS_MYC_SKIN_KEY, null);
			string tileId = UnityEngine.PlayerPrefs.GetString (CartoonMenuController.PREFS_MYC_TILE_KEY, null);

			JsonData skillData = ConfigDao.Instance.Skins ["skills"];
			IList<JsonData> skillList = skillData.ValueAsArray ();

			JsonData skinData = ConfigDao.Instance.Skins ["skins"];
			IList<JsonData> skinList = skinData.ValueAsArray ();

			JsonData skinData1 = ConfigDao.Instance.Skins ["tiles"];
			IList<JsonData> skinList1 = skinData1.ValueAsArray ();

			JsonData skinData2 = ConfigDao.Instance.Skins ["items"];
			IList<JsonData> skinList2 = skinData2.ValueAsArray ();

			// All four keys are read in one try block. A missing key therefore leaves that field
			// and every later one at its previous value, and the error is logged rather than
			// rethrown.
			try {
				_lotteryCooldownSeconds = (int)ConfigDao.Instance.Skins ["lottery_cooldown_seconds"].ValueAsInt();
				_viewAdMinusLotteryCooldownSeconds = (int)ConfigDao.Instance.Skins ["view_ad_minus_lottery_cooldown_seconds"].ValueAsInt();
				_nextUpdateAvailableItemsMsTime = (long)ConfigDao.Instance.Skins ["next_update_available_item_time"].ValueAsLong ();
				_nextUpdateAvailableItemsUTCISO = (string)ConfigDao.Instance.Skins ["next_update_available_item_time_utc_iso"].ValueAsString ();
			} catch (Exception e) {
				UnityEngine.Debug.LogErrorFormat ("parse next_update_available_item_time error: {0}", e);
			}

			// If the timestamp is missing, a fixed default string is used instead.
			try {
				_maxCoinsOneDayLastUpdateTimeUTCISO = (string)ConfigDao.Instance.Skins ["max_coins_one_day_last_update_time_utc_iso"].ValueAsString ();
			} catch(Exception e) {
				UnityEngine.Debug.LogErrorFormat ("parse max_coins_one_day_last_update_time_utc_iso error: {0}", e);
				_maxCoinsOneDayLastUpdateTimeUTCISO = "2017-12-05T21:00:00+00:00Z";
			}
			// A failure here is not caught locally, so it jumps to the outer catch before anything
			// is cleared and the previous catalog stays intact.
			_maxCoinsOneDay = (int)ConfigDao.Instance.Skins ["max_coins_one_day"].ValueAsInt ();

			// Everything is cleared before refilling, so repeated calls do not duplicate entries.
			// From this point on, an exception leaves the collections partly filled.
			mSkinEntryDic.Clear ();
			mSkinEntries.Clear ();
			mIdToSkinEntreisDic.Clear ();
			mIdToSkillEntreisDic.Clear ();

			mTileEntries.Clear ();
			mTileEntryDic.Clear ();
			mIdToTileEntreisDic.Clear ();

			mItemEntries.Clear ();
			mItemEntryDic.Clear ();
			mIdToItemEntreisDic.Clear ();

			mCrownEntries.Clear ();
			mCrownEntryDic.Clear ();
			mIdToCrownEntreisDic.Clear ();


			mGamePropEntries.Clear ();
			mItemGamePropDic.Clear ();
			mIdToGamePropEntreisDic.Clear ();
			// A repeated skill id overwrites the earlier skill.
			foreach (JsonData d in skillList) {
				SkillEntry d2 = new SkillEntry();
				d2.Name = d ["name"].ValueAsString();
				d2.Id = d ["id"].ValueAsString();
				d2.Desc = d ["desc"].ValueAsString ();
				d2.FunctionId = d ["function_id"].ValueAsString();
				// If the int reading is 0, the buff is read again as a double so a fractional
				// value is kept. Nonzero values are stored from the int reading.
				int buffInt = d ["buff"].ValueAsInt();
				if (buffInt == 0) {
					d2.Buff = d ["buff"].ValueAsDouble();
				} else {
					d2.Buff = buffInt;
				}
				d2.BuffDisplay = d ["buffDisplay"].ValueAsString ();
				if (d.ValueAsObject ().ContainsKey ("type") == true) {
					d2.Type = d ["type"].ValueAsString ();
				}
				mIdToSkillEntreisDic [d2.Id] = d2;
			}

			// i becomes each entry's position. Because it is pre-incremented from -1, the first
			// entry gets 0.
			int i = -1;
			bool hasCur = false;
			SkinEntry firstDefault = null;
			foreach (JsonData d in skinList) {
				SkinEntry d2 = new SkinEntry ();
				d2.Parse (d, mIdToSkillEntreisDic);
				if (firstDefault == null && d2.Default) {
					firstDefault = d2;
				}

				// With no saved skin, the first default entry becomes current and its id is saved.
				// skinId is now set, so later entries take the ownership branch. Example: with
				// defaults at positions 2 and 5 and no saved id, entry 2 is marked, and entry 5 is
				// compared against entry 2's id.
				if (string.IsNullOrEmpty (skinId)) {
					if (d2.Default) {
						d2.Cur = true;
						hasCur = true;
						skinId = d2.Id;
						UnityEngine.PlayerPrefs.SetString (CartoonMenuController.PREFS_MYC_SKIN_KEY, d2.Id);
					}
				} else {
					// A saved skin becomes current only if it is owned or rented with a time
					// limit. Otherwise no entry matches, and the check after the loop takes over.
					if (UserDao.Instance.hasOwnedSkin (skinId) || UserDao.Instance.GetOwnedItemType(skinId) == OwnedItemType.RentTimeLimit) {
						if (d2.Id.Equals (skinId)) {
							d2.Cur = true;
							hasCur = true;
						}
					}
				}
				mIdToSkinEntreisDic [d2.Id] = d2;
				mSkinEntryDic [d2.Id] = ++i;
				mSkinEntries.Add (d2);
			}
			// Example: if the saved id belongs to a skin that is no longer owned, hasCur stays
			// false, so the first default is marked and its id overwrites the saved preference. If
			// there is no default entry at all, no skin is marked.
			if (!hasCur && (firstDefault != null)) {
				firstDefault.Cur = true;
				UnityEngine.PlayerPrefs.SetString (CartoonMenuController.PREFS_MYC_SKIN_KEY, firstDefault.Id);
			}

			i = -1;
			hasCur = false;

			TileEntry firstTileDefault = null;
			foreach (JsonData d in skinList1) {
				TileEntry d2 = new TileEntry ();
				d2.Parse (d, mIdToSkillEntreisDic);
				if (firstTileDefault == null && d2.Default) {
					firstTileDefault = d2;
				}

				// Tiles use the same selection as skins, but with the tile preference key.
				if (string.IsNullOrEmpty (tileId)) {
					if (d2.Default) {
						d2.Cur = true;
						hasCur = true;
						tileId = d2.Id;
						UnityEngine.PlayerPrefs.SetString (CartoonMenuController.PREFS_MYC_TILE_KEY, d2.Id);
					}
				} else {
					if (UserDao.Instance.hasOwnedSkin (tileId) || UserDao.Instance.GetOwnedItemType(tileId) == OwnedItemType.RentTimeLimit) {
						if (d2.Id.Equals (tileId)) {
							d2.Cur = true;
							hasCur = true;
						}
					}
				}


				mIdToTileEntreisDic [d2.Id] = d2;
				mTileEntryDic [d2.Id] = ++i;
				mTileEntries.Add (d2);
			}
			if (!hasCur && (firstTileDefault != null)) {
				firstTileDefault.Cur = true;
				UnityEngine.PlayerPrefs.SetString (CartoonMenuController.PREFS_MYC_TILE_KEY, firstTileDefault.Id);
			}

			// One counter is shared by all three tabs, so the values in the position maps count
			// accepted items across the whole array. For example, ink bottles at 0 and 1 followed
			// by a crown give the crown 2, even though it is first in mCrownEntries. Items with
			// any other tab are skipped.
			i = -1;
			foreach (JsonData d in skinList2) {
				ItemEntry d2 = new ItemEntry ();
				d2.Parse (d, mIdToSkillEntreisDic);
				switch (d2.Tab) {
				case "game_prop":
					mIdToGamePropEntreisDic [d2.Id] = d2;
					mItemGamePropDic [d2.Id] = ++i;
					mGamePropEntries.Add (d2);
					break;
				case "ink_bottle":
					mIdToItemEntreisDic [d2.Id] = d2;
					mItemEntryDic [d2.Id] = ++i;
					mItemEntries.Add (d2);

					break;
				case "crown":
					mIdToCrownEntreisDic[d2.Id] = d2;
					// Crowns of type iap-consume or iap-non-consume go into the list and position
					// map only when their "store" property is "gp" or "all" and
					// ChinaPublish.IsChinaPublish is false. They always go into the id map.
					if (d2.ItemType == "iap-consume" || d2.ItemType == "iap-non-consume") {
						if (d2.Properties["store"].ValueAsString()=="gp" || d2.Properties["store"].ValueAsString()=="all") {
							if (!ChinaPublish.IsChinaPublish) {
								mCrownEntryDic [d2.Id] = ++i;
								mCrownEntries.Add (d2);
							}
						}
					} else {
						mCrownEntryDic [d2.Id] = ++i;
						mCrownEntries.Add (d2);
					}
					break;
				}
			}
		} catch (Exception e) {
			// The config is replaced with the bundled "skinskill" text resource when it is
			// non-empty. The replacement is not parsed here, so the collections stay as they were
			// at the failure until LoadSkins runs again.
			UnityEngine.Debug.LogErrorFormat ("parse config json error: {0}, statck trace: {1}\n retry", e, e.StackTrace);
			UnityEngine.TextAsset ta = (UnityEngine.TextAsset)UnityEngine.Resources.Load ("skinskill", typeof(UnityEngine.TextAsset));
			if (ta != null && !string.IsNullOrEmpty(ta.text)) {
				ConfigDao.Instance.Skins = JsonMapper.ToObject (ta.text);
			}
		}
	}

	void GetSkinConfig() {
		RestApi.RestApi.Instance.Request (HTTPMethods.Get, "/config/skins", false, string.Empty, OnGetSkinConfig, 10);
	}

	/// <summary>
	/// On failure the same request is sent again. On success only the config is replaced, so
	/// LoadSkins has to run afterwards to rebuild the collections.
	/// </summary>
	void OnGetSkinConfig(bool isOK, JsonData data, Dictionary<string, object> parameterPass) {
		if (isOK) {
			ConfigDao.Instance.Skins = data;
		} else {
			GetSkinConfig ();
		}
	}


	public int SkinCount
	{
		get {
			return mSkinEntries.Count;
		}
	}

	public int TileCount
	{
		get {
			return mTileEntries.Count;
		}
	}

	public int ItemCount
	{
		get {
			return mItemEntries.Count;
		}
	}

	public int CrownCount
	{
		get {
			return mCrownEntries.Count;
		}
	}

	public int GamePropCount
	{
		get {
			return mGamePropEntries.Count;
		}
	}

	#region safe data access

	/// <summary>
	/// Unknown ids fall back to the entry with id "0". That entry must exist, because it is looked
	/// up before the check.
	/// </summary>
	public SkinEntry GetSkinEntry(string skinId)
	{
		SkinEntry entry = mIdToSkinEntreisDic ["0"];
		if (mIdToSkinEntreisDic.ContainsKey (skinId)) {
			entry = mIdToSkinEntreisDic [skinId];
		}
		return entry;
	}


	/// <summary>
	/// Unknown ids fall back to tile "3000", which must be present for the same reason.
	/// </summary>
	public TileEntry GetTileSkinEntry(string tileSkinId)
	{
		TileEntry entry = mIdToTileEntreisDic ["3000"];
		if (mIdToTileEntreisDic.ContainsKey (tileSkinId)) {
			entry = mIdToTileEntreisDic [tileSkinId];
		}
		return entry;
	}

	/// <summary>
	/// Only ink_bottle items are searched here, and unknown ids fall back to "2001", which must be
	/// present.
	/// </summary>
	public ItemEntry GetItemEntry(string ItemId)
	{
		ItemEntry entry = mIdToItemEntreisDic ["2001"];
		if (mIdToItemEntreisDic.ContainsKey (ItemId)) {
			entry = mIdToItemEntreisDic [ItemId];
		}
		return entry;
	}

	#endregion

}
