/*
 * Builds a lottery prize from a JSON object. Its item key holds the prize item, which is parsed
 * through BaseEntry, and its reward object adds category, reward type, expiry, redeem amount and
 * card type. Reward fields that are missing keep empty or zero values. The reward type string is
 * mapped to LotteryRewardType, with Money as the fallback.
 */
using System.Collections.Generic;

using LitJson;

public class LotteryEntry: BaseEntry
{
	string rewardCategoly;
	int _timeLimit;
	string _cardType = string.Empty;
	LotteryRewardType rewardType;
	System.DateTime expiredDateTime;
	int redeemMoney;
	public LotteryEntry()
	{
	}

	/// <summary>
	/// This method hides BaseEntry.Parse rather than overriding it, so a call made through a
	/// BaseEntry reference parses d as the item itself. d must contain an item key.
	/// </summary>
	public void Parse(JsonData d, Dictionary<string, SkillEntry> idToSkillEntreisDic)
	{
		base.Parse(d["item"], idToSkillEntreisDic);
		IDictionary<string, JsonData> dt = d.ValueAsObject ();

		string rewradCategoly  = string.Empty;
		string type = string.Empty;
		string expiredTime = string.Empty;
		int redeemMoney = 0;
		if (dt.ContainsKey ("reward")) {
			IDictionary<string, JsonData> dt1 = dt ["reward"].ValueAsObject ();
			if (dt1.ContainsKey ("reward_categoly")) {
				rewradCategoly = dt1 ["reward_categoly"].ValueAsString ();
			}
			if (dt1.ContainsKey ("reward_type")) {
				type = dt1 ["reward_type"].ValueAsString ();
			}

			if (dt1.ContainsKey ("expired_time")) {
				expiredTime = dt1 ["expired_time"].ValueAsString ();
			}
			if (dt1.ContainsKey ("redeem_money")) {
				redeemMoney = dt1 ["redeem_money"].ValueAsInt ();
			}

			if (dt1.ContainsKey ("card_type")) {
				_cardType = dt1 ["card_type"].ValueAsString ();
			}
		}

		// time_limit_seconds sits beside reward, not inside it, and stays 0 when missing.
		if (dt.ContainsKey ("time_limit_seconds")) {
			_timeLimit = dt ["time_limit_seconds"].ValueAsInt ();
		}

		this.rewardCategoly = rewradCategoly;
		// A missing or unrecognized reward_type, including the empty string, becomes Money.
		switch (type) 
		{
		case "money":
			this.rewardType = LotteryRewardType.Money;
			break;
		case "time_limit":
			this.rewardType = LotteryRewardType.TimeLimit;
			break;
		case "forever":
			this.rewardType = LotteryRewardType.Forever;
			break;
		default:
			this.rewardType = LotteryRewardType.Money;
			break;
		}
		this.redeemMoney = redeemMoney;
		// When expired_time is missing the string stays empty, parsing throws, and the expiry
		// falls back to DateTime's default value.
		try
		{
			this.expiredDateTime = System.DateTime.Parse(expiredTime);
		}
		catch
		{
			this.expiredDateTime = new System.DateTime ();
		}
	}

	public string RewardCategoly
	{
		get
		{
			return this.rewardCategoly;
		}
	}

	public int TimeLimit
	{
		get
		{
			return this._timeLimit;
		}
	}

	public string CardType
	{
		get
		{
			return this._cardType;
		}
	}

	public LotteryRewardType RewardType
	{
		get
		{
			return this.rewardType;
		}
	}

	public System.DateTime ExpiredDateTime
	{
		get
		{
			return this.expiredDateTime;
		}
	}

	public int RedeemMoney
	{
		get
		{
			return this.redeemMoney;
		}
	}
}
