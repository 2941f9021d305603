// Part of the game-server stand-in: the user's economy (shop, ads, chests, in-app purchases, match coins), priced from the skins config.
using System;
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace GameServer
{
    public static partial class StandInServer
    {
        static JsonData Econ(JsonData user) => user["user_economic_info"];

        static JsonData Entry(string kind, string id) => s_Skins[kind].ValueAsArray().FirstOrDefault(e => Str(e, "id") == id);

        static bool Owns(JsonData econ, string list, string id) => econ[list].ValueAsArray().Any(x => x.ValueAsString() == id);

        /// <summary>Owned for good (a rental ends). Tile ids go into "skins" too, where the client's current-tile and ad checks look.</summary>
        static void Grant(JsonData econ, string kind, string id)
        {
            foreach (string list in kind == "tiles" ? new[] { "tiles", "skins" } : new[] { kind })
                if (!Owns(econ, list, id)) econ[list].Add(id);
            econ["rentals"].ValueAsObject().Remove(id);
        }

        static void Pay(JsonData econ, string field, int cost)
        {
            if (cost < 0) throw new Fail(400, 400, "bad count");
            if (Int(econ, field) < cost) throw new Fail(400, field == "gems" ? 2002 : 2001, "not enough " + field);
            econ[field] = Int(econ, field) - cost;
        }

        /// <summary>
        /// skins/tiles {method:"buy", buy_method:"money"|"gems"}; items {method:"buy", count, buy_method} or {method:"use", count};
        /// skins/{id} {method:"view_ad"} for any ad-priced (type 2) skin, tile or item. Only types 0, 1 and 20 are sold;
        /// a coins-consume-prop pack (buy_item_id and num matching the request) sets the coin price of a prop.
        /// </summary>
        static JsonData Shop(JsonData user, string kind, string id, JsonData body)
        {
            JsonData econ = Econ(user);
            string method = Str(body, "method");
            int count = Math.Max(1, Int(body, "count"));
            if (method == "view_ad" && kind == "skins") return ViewAd(econ, id);
            if (method == "use" && kind == "items")
            {
                int have = Int(econ["items"], id);
                if (have < count) throw new Fail(400, 2004, "not enough items");
                econ["items"][id] = have - count;
                return econ;
            }
            if (method != "buy") throw new Fail(400, 400, "unknown method");
            JsonData e = Entry(kind, id) ?? throw new Fail(404, 404, "no such " + kind);
            if (kind != "items") count = 1;
            if (Str(e, "item_type") == "gems-consume-coin")
            {
                Pay(econ, "gems", Int(e, "gems") * count);
                econ["money"] = Int(econ, "money") + Int(e["properties"], "money") * count;
                return econ;
            }
            int type = Int(e, "type");
            if (type != 0 && type != 1 && type != 20) throw new Fail(400, 2003, "not for sale");
            if (kind != "items" && Owns(econ, kind, id)) throw new Fail(409, 2005, "already owned");
            bool gems = Str(body, "buy_method") == "gems";
            JsonData pack = kind == "items" && !gems ? s_Skins["items"].ValueAsArray().FirstOrDefault(p => Str(p, "item_type") == "coins-consume-prop"
                && Str(p["properties"], "buy_item_id") == id && Int(p["properties"], "num") == count) : null;
            Pay(econ, gems ? "gems" : "money", pack != null ? Int(pack, "price") : Int(e, gems ? "gems" : "price") * count);
            if (kind == "items") econ["items"][id] = Int(econ["items"], id) + count;
            else
            {
                Grant(econ, kind, id);
                if (Bool(e, "suit") && Str(e, "child_skins") != null)
                    foreach (string child in Str(e, "child_skins").Split(',')) Grant(econ, "skins", child);
            }
            return econ;
        }

        /// <summary>Counts an ad watched for a type-2 entry; at view_ad_need a skin or tile is owned, an item gains one (and its count restarts).</summary>
        static JsonData ViewAd(JsonData econ, string id)
        {
            string kind = new[] { "skins", "tiles", "items" }.FirstOrDefault(k => Entry(k, id) != null) ?? throw new Fail(404, 404, "no such item");
            JsonData e = Entry(kind, id);
            if (Int(e, "type") != 2) throw new Fail(400, 2003, "not an ad item");
            int views = Int(econ["skin_ad_views"], id) + 1;
            if (views >= Int(e, "view_ad_need"))
            {
                if (kind == "items") { econ["items"][id] = Int(econ["items"], id) + 1; views = 0; }
                else Grant(econ, kind, id);
            }
            econ["skin_ad_views"][id] = views;
            return econ;
        }

        /// <summary>Match coins: credited up to the config's max_coins_one_day for the current day (days start at the config's anchor time).</summary>
        static JsonData Offline(JsonData user, int coins)
        {
            if (coins < 0) throw new Fail(400, 400, "bad coin_count");
            long day = Day();
            if (user["day"].ValueAsLong() != day) { user["day"] = day; user["day_coins"] = 0; }
            int max = Int(s_Skins, "max_coins_one_day"), gained = Int(user, "day_coins");
            int credit = max > 0 ? Math.Min(coins, Math.Max(0, max - gained)) : coins;
            JsonData econ = Econ(user);
            econ["money"] = Int(econ, "money") + credit;
            user["day_coins"] = gained + credit;
            user["last_game_coins"] = credit;
            return econ;
        }

        static JsonData AdGame(JsonData user)
        {
            JsonData econ = Econ(user);
            econ["money"] = Int(econ, "money") + Int(s_Settings, "ad_game_coins");
            return econ;
        }

        /// <summary>An ad takes view_ad_minus_lottery_cooldown_seconds off the chest cooldown (never before now).</summary>
        static JsonData AdLottery(JsonData user)
        {
            JsonData econ = Econ(user);
            DateTime end = Cooldown(econ).AddSeconds(-Int(s_Skins, "view_ad_minus_lottery_cooldown_seconds"));
            econ["lottery_cooldown_time"] = Iso(end < Now ? Now : end);
            return econ;
        }

        static DateTime Cooldown(JsonData econ)
        {
            string s = Str(econ, "lottery_cooldown_time");
            return string.IsNullOrEmpty(s) ? DateTime.MinValue : DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// treasure {method:"redeem", crownList:[3 × "1"-"3"]}: after the cooldown, three crowns open a chest (222 gold "2";
        /// 221/220/211/210/200 silver "1"; else bronze "0", as crown digits 0-2) and start lottery_cooldown_seconds.
        /// treasure/2 {method:"newbie"}: once, the settings' newbie rewards. treasure/{type} {method:"buy", item_id}: a
        /// "treasure" item of that treasure_type, paid in coins (type 1) or gems (type 20).
        /// </summary>
        static JsonData Treasure(JsonData user, string type, JsonData body)
        {
            JsonData econ = Econ(user);
            var t = new JsonData();
            var items = JsonMapper.ToObject("[]");
            int money0 = Int(econ, "money"), gems0 = Int(econ, "gems"), addMoney, addGems = 0;
            switch (Str(body, "method"))
            {
                case "redeem":
                    var crowns = body["crownList"]?.ValueAsArray()?.Select(c => c.ValueAsInt() - 1).OrderByDescending(c => c).ToList();
                    if (type != null || crowns == null || crowns.Count != 3 || crowns.Any(c => c < 0 || c > 2)) throw new Fail(400, 400, "three crowns 1-3 needed");
                    if (Cooldown(econ) > Now) throw new Fail(403, 2006, "chest cooldown running");
                    string digits = string.Concat(crowns);
                    string chest = digits == "222" ? "2" : digits[0] == '2' ? "1" : "0";
                    econ["lottery_cooldown_time"] = Iso(Now.AddSeconds(Int(s_Skins, "lottery_cooldown_seconds")));
                    Draw(econ, chest, items, out addMoney, out addGems);
                    break;
                case "newbie":
                    if (type != "2" || Bool(user, "newbie_done")) throw new Fail(403, 2007, "newbie chest already opened");
                    user["newbie_done"] = true;
                    JsonData newbie = s_Settings["newbie"];
                    foreach (JsonData r in newbie["rewards"].ValueAsArray()) items.Add(Reward(econ, Str(r, "kind"), Entry(Str(r, "kind") == "ink_bottle" ? "items" : Str(r, "kind"), Str(r, "id")), Int(r, "days")));
                    addMoney = Int(newbie, "coins");
                    econ["money"] = Int(econ, "money") + addMoney;
                    break;
                case "buy":
                    JsonData e = Entry("items", Str(body, "item_id"));
                    if (e == null || Str(e, "item_type") != "treasure" || Str(e["properties"], "treasure_type") != type) throw new Fail(404, 404, "no such chest");
                    if (Int(e, "type") == 20) Pay(econ, "gems", Int(e, "gems"));
                    else Pay(econ, "money", Int(e, "price"));
                    Draw(econ, type, items, out addMoney, out addGems);
                    break;
                default: throw new Fail(400, 400, "unknown method");
            }
            t["economic_info"] = econ;
            t["add_money"] = addMoney;
            t["add_gems"] = addGems;
            t["extract_item"] = items;
            t["cooldown_time"] = Str(body, "method") == "redeem" ? Str(econ, "lottery_cooldown_time") : "";
            return Ok("treasures", t);
        }

        /// <summary>A chest of the settings' table: coins and gems in their ranges, then "cards" entries drawn from the skins, tiles and ink bottles on sale.</summary>
        static void Draw(JsonData econ, string chest, JsonData items, out int addMoney, out int addGems)
        {
            JsonData table = s_Settings["treasures"][chest] ?? throw new Fail(400, 400, "no such chest type");
            int n = Int(s_State, "draws");
            s_State["draws"] = n + 1;
            var rnd = new Random(Seed + n);
            int Range(string key) => rnd.Next(table[key][0].ValueAsInt(), table[key][1].ValueAsInt() + 1);
            addMoney = Range("coins");
            addGems = Range("gems");
            econ["money"] = Int(econ, "money") + addMoney;
            econ["gems"] = Int(econ, "gems") + addGems;
            bool OnSale(JsonData e) => !Bool(e, "default") && new[] { 1, 2, 20 }.Contains(Int(e, "type")) && !Bool(e, "suit");
            var pools = new List<KeyValuePair<string, List<JsonData>>>
            {
                new KeyValuePair<string, List<JsonData>>("skins", s_Skins["skins"].ValueAsArray().Where(OnSale).ToList()),
                new KeyValuePair<string, List<JsonData>>("tiles", s_Skins["tiles"].ValueAsArray().Where(OnSale).ToList()),
                new KeyValuePair<string, List<JsonData>>("ink_bottle", s_Skins["items"].ValueAsArray().Where(e => Str(e, "tab") == "ink_bottle" && OnSale(e)).ToList()),
            };
            pools.RemoveAll(p => p.Value.Count == 0);
            for (int i = 0; i < Int(table, "cards") && pools.Count > 0; i++)
            {
                var pool = pools[rnd.Next(pools.Count)];
                JsonData e = pool.Value[rnd.Next(pool.Value.Count)];
                bool forever = rnd.NextDouble() < table["forever_chance"].ValueAsDouble();
                items.Add(Reward(econ, pool.Key, e, forever ? 0 : Int(table, "rental_days")));
            }
        }

        /// <summary>
        /// One card: an ink bottle adds one; a skin or tile already owned turns into the settings' redeem_money for its rarity;
        /// else it is owned (days 0) or rented for that many days (added to a running rental).
        /// </summary>
        static JsonData Reward(JsonData econ, string kind, JsonData entry, int days)
        {
            string id = Str(entry, "id");
            var item = JsonMapper.ToObject(entry.ToJson());
            item["item_type"] = kind;
            var reward = new JsonData();
            reward["reward_categoly"] = kind;
            reward["card_type"] = days > 0 ? "time_limit" : "forever";
            reward["reward_type"] = days > 0 ? "time_limit" : "forever";
            reward["expired_time"] = "";
            reward["redeem_money"] = 0;
            int seconds = 0;
            if (kind == "ink_bottle") { econ["items"][id] = Int(econ["items"], id) + 1; reward["card_type"] = reward["reward_type"] = "forever"; }
            else if (Owns(econ, kind, id))
            {
                int money = Int(s_Settings["redeem_money"], Int(entry, "rare").ToString());
                econ["money"] = Int(econ, "money") + money;
                reward["reward_type"] = "money";
                reward["redeem_money"] = money;
            }
            else if (days == 0) Grant(econ, kind, id);
            else
            {
                string was = Str(econ["rentals"], id);
                DateTime from = was == null ? Now : DateTime.Parse(was, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
                DateTime end = (from < Now ? Now : from).AddDays(days);
                econ["rentals"][id] = Iso(end);
                reward["expired_time"] = Iso(end);
                seconds = days * 86400;
            }
            var x = new JsonData();
            x["item"] = item;
            x["time_limit_seconds"] = seconds;
            x["reward"] = reward;
            return x;
        }

        /// <summary>
        /// {reception: the store receipt}: its Payload (JSON text) names product_id and transaction_id; a product of the config
        /// (an item whose properties.product_id matches) adds properties.gems (type 30), removes ads (31) or subscribes (32).
        /// A transaction is accepted once.
        /// </summary>
        static JsonData Iap(JsonData user, JsonData body)
        {
            JsonData payload = JsonMapper.ToObject(Str(body["reception"], "Payload") ?? throw new Fail(400, 2009, "receipt without Payload"));
            string product = Str(payload, "product_id"), tid = Str(payload, "transaction_id");
            if (string.IsNullOrEmpty(tid)) throw new Fail(400, 2009, "receipt without transaction_id");
            if (user["transactions"].ValueAsArray().Any(x => x.ValueAsString() == tid)) throw new Fail(409, 2008, "transaction already used");
            JsonData e = s_Skins["items"].ValueAsArray().FirstOrDefault(i => Str(i["properties"], "product_id") == product) ?? throw new Fail(400, 2009, "unknown product");
            JsonData econ = Econ(user);
            switch (Int(e, "type"))
            {
                case 31: econ["remove_ads"] = true; break;
                case 32: econ["subscribed"] = true; break;
                default: econ["gems"] = Int(econ, "gems") + Int(e["properties"], "gems"); break;
            }
            user["transactions"].Add(tid);
            return Ok("user_economic_info", econ);
        }
    }
}
