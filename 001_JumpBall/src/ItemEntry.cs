/*
 * Holds one catalog item parsed from JSON. Besides the base fields, it keeps the item's tab, an
 * availability flag and the raw properties map, and it works out a button type from that map. Call
 * Parse right after construction, before reading any of these.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class ItemEntry : BaseEntry {
	private string tab;
	private bool _available;
	private IDictionary<string, JsonData> properties = new Dictionary<string, JsonData>();
	public enum BTN_TYPE {
		CHEST,
		NONE
	}
	BTN_TYPE mPropBtnType = BTN_TYPE.NONE;

	public ItemEntry () {
		
	}

	/// <summary>
	/// If the record has no "tab" key the item goes into the "ink_bottle" tab, and if it has no
	/// "available" key the item counts as available.
	/// </summary>
	public void Parse(JsonData d, Dictionary<string, SkillEntry> idToSkillEntreisDic) {
		base.Parse (d, idToSkillEntreisDic);
		Properties = d ["properties"].ValueAsObject();
		if (d.ValueAsObject().ContainsKey("tab") == true) {
			this.Tab = d["tab"].ValueAsString();
		} else {
			this.Tab = "ink_bottle";
		}

		if (d.ValueAsObject().ContainsKey("available") == true) {
			this._available = d["available"].ValueAsBoolean();
		} else {
			this._available = true;
		}
	}

	public string Tab
	{
		get { return this.tab; }
		set { this.tab = value; }
	}

	public bool Available
	{
		get { return this._available; }
	}

	public IDictionary<string, JsonData> Properties
	{
		get { return this.properties; }
		set { this.properties = value; }
	}

	public BTN_TYPE PropBtnType
	{
		get {
			// Once mPropBtnType becomes CHEST it is never set back to NONE, even if Properties is
			// replaced later.
			if (Properties != null
				&& Properties.ContainsKey("button_type")
				&& Properties ["button_type"].ValueAsString ().Equals ("chest")) {
				mPropBtnType = BTN_TYPE.CHEST;
			}
			return mPropBtnType; 
		}
	}
}
