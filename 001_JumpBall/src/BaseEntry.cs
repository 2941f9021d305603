/*
 * Holds one store item read from a JSON object. Parse reads the keys id, name, price, default and
 * skill without first checking that they exist, and gives every other key a default when it is
 * missing. Skill ids are resolved against a dictionary the caller passes in, and platform names
 * are turned into a set. Name, Desc and SubDesc store raw keys and pass them through the I18N
 * instance on every read, so the stored text is a lookup key, not display text. The color change
 * mode is kept as an int and exposed as an enum through ColorChange. Parse never sets Purchased or
 * Cur; callers set them.
 */
using System;
using LitJson;
using System.Collections.Generic;

public class BaseEntry
{
	string desc;
	string itemType;
	int rare;
	string subDesc;
	string name;
	string id;
	int price;
	int gemsPrice;
	bool purchased;
	bool _default;
	bool cur;
	int type;
	/// <summary>
	/// Ad views that the JSON asks for on this entry; 0 when the key is missing or null.
	/// </summary>
	int view_ad_need;
	/// <summary>
	/// Ad views still to go, worked out in Parse for type 2 entries only.
	/// </summary>
	int view_ad_remain;
	/// <summary>
	/// Holds 0, 1 or 2, which the ColorChange property maps to NotChange, ChangeColor and
	/// ColorRelation.
	/// </summary>
	int color_change_type;
	int need_change_bump;
	int change_skin_in_game;
	int need_change_shader;
	bool _customMask;

	/// <summary>
	/// Holds only All when display_platform is missing. It is empty when the key is present but
	/// names no platform that Parse recognizes.
	/// </summary>
	HashSet<DisplayPlatformEnum> displayPlatform = new HashSet<DisplayPlatformEnum>();
	List<SkillEntry> skills = new List<SkillEntry>();
	List<String> colorRelation = new List<string>();
	public BaseEntry ()
	{
	}

	/// <summary>
	/// Call this once on a fresh instance. Skills and ColorRelation are added to and never cleared,
	/// so a second Parse on the same object doubles their contents. idToSkillEntreisDic may be
	/// null.
	/// </summary>
	public void Parse(JsonData d, Dictionary<string, SkillEntry> idToSkillEntreisDic)
	{
		this.Id = d["id"].ValueAsString();
		this.Name = d["name"].ValueAsString();
		this.Price = d["price"].ValueAsInt();
		this.Default = d["default"].ValueAsBoolean();
		// Optional numbers fall back to 0 and optional strings to empty when their key yields
		// null.
		this.Type = d["type"] != null ? d["type"].ValueAsInt() : 0;
		this.ViewAdNeed = d["view_ad_need"] != null ? d["view_ad_need"].ValueAsInt() : 0;
		// Type and ViewAdNeed must already be set when this line runs. For type 2, the views
		// already recorded for this id are subtracted: view_ad_need 5 with 3 recorded views gives
		// 2. Any other type gives 0.
		this.ViewAdRemain = this.Type == 2 ? this.ViewAdNeed - UserDao.Instance.GetSkinAdViewCount(this.Id) : 0;
		this.SubDesc = d["subDesc"] != null ? d["subDesc"].ValueAsString() : string.Empty;
		this.Desc = d["desc"] != null ? d["desc"].ValueAsString() : string.Empty;
		this.Rare = d["rare"] != null ? d["rare"].ValueAsInt() : 0;
		this.CustomMask = d["custom_mask"] != null ? d["custom_mask"].ValueAsBoolean() : false;
		// A missing color_type means NotChange. A value outside 0 to 2, such as 3, falls to the
		// default branch and leaves ColorChange unchanged, which on a fresh instance is NotChange
		// because the backing int starts at 0.
		if (!d.ValueAsObject().ContainsKey("color_type")) {
			ColorChange = ColorChangeType.NotChange;
		} else {
			int flag = d["color_type"].ValueAsInt();
			switch (flag) {
			case 0:
				ColorChange = ColorChangeType.NotChange;
				break;
			case 1:
				ColorChange = ColorChangeType.ChangeColor;
				break;
			case 2:
				ColorChange = ColorChangeType.ColorRelation;
				break;  
			default:
				break;
			}
		}
		// These four integer settings check whether the key exists instead of checking for null,
		// and default to 0.
		this.GemsPrice = !d.ValueAsObject().ContainsKey("gems") ? 0 : d ["gems"].ValueAsInt ();
		this.NeedChangeBump = !d.ValueAsObject().ContainsKey("need_change_bump") ? 0 : d["need_change_bump"].ValueAsInt();
		this.NeedChangeShader = !d.ValueAsObject().ContainsKey("need_change_shader") ? 0 : d["need_change_shader"].ValueAsInt();
		this.ChangeSkinInGame = !d.ValueAsObject().ContainsKey("change_skin_in_game") ? 0 : d["change_skin_in_game"].ValueAsInt();
		// Each recognized name adds one enum value. Unrecognized names are ignored, and repeated
		// names collapse into one entry in the set.
		if (d.ValueAsObject().ContainsKey("display_platform"))
		{			
			foreach(JsonData x in  d["display_platform"].ValueAsArray())
			{
				switch (x.ValueAsString())
				{
				case "ios":
					this.displayPlatform.Add (DisplayPlatformEnum.iOS);
					break;
				case "android":
					this.displayPlatform.Add (DisplayPlatformEnum.Android);
					break;
				case "webgl":
					this.displayPlatform.Add (DisplayPlatformEnum.WebGL);
					break;
				case "all":
					this.displayPlatform.Add (DisplayPlatformEnum.All);
					break;
				}
			}
		}
		else
		{
			this.displayPlatform.Add (DisplayPlatformEnum.All);
		}
 
		// A missing item_type becomes "unknown" rather than an empty string.
		if (d.ValueAsObject().ContainsKey("item_type"))
		{			
			this.itemType = d["item_type"].ValueAsString();
		}
		else
		{
			this.itemType = "unknown";
		}


		// Ids are split on commas, so "s1,s2" gives two lookups. Ids not in the dictionary are
		// skipped, and a null dictionary adds no skills at all. An empty string splits into a
		// single empty id.
		string[] ids = d["skill"].ValueAsString().Split(new char[]{',',});
		if (idToSkillEntreisDic != null) {
			for (int i = 0; i < ids.Length; i++) {
				if (idToSkillEntreisDic.ContainsKey (ids [i])) {
					Skills.Add (idToSkillEntreisDic [ids [i]]);
				}
			}
		}

		// Each comma-separated value is kept in order, empty ones included, so "red,,blue" adds
		// three entries.
		if (d.ValueAsObject().ContainsKey("color_relation"))
		{
			string[] ids2 = d["color_relation"].ValueAsString().Split(new char[]{',',});
			for (int i = 0; i < ids2.Length; i++) {
				ColorRelation.Add (ids2 [i]);
			}
		}

	}

	/// <summary>
	/// True when the set holds All or Android. An entry listed only for iOS or WebGL returns false.
	/// </summary>
	public bool isDisplayEnable
	{ 
		get
		{
			if(this.displayPlatform.Contains(DisplayPlatformEnum.All))
			{
				return true;
			}
			if (this.displayPlatform.Contains(DisplayPlatformEnum.Android))
			{
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// The getter returns the translation of the stored key; the setter stores the key itself.
	/// </summary>
	public string Desc
	{ 
		get
		{
			return Honeti.I18N.instance.getValue (this.desc);
		}
		set
		{
			this.desc = value;
		}
	}

	public string ItemType
	{ 
		get
		{
			return this.itemType;
		}
	}

	public int Rare
	{ 
		get
		{
			return this.rare;
		}
		set
		{
			this.rare = value;
		}
	}

	public string SubDesc
	{ 
		get
		{
			return Honeti.I18N.instance.getValue (this.subDesc);
		}
		set
		{
			this.subDesc = value;
		}
	}

	public string Name
	{ 
		get
		{
			return Honeti.I18N.instance.getValue (this.name);
		}
		set
		{
			this.name = value;
		}
	}

	public string Id
	{ 
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	public int Price
	{ 
		get
		{
			return this.price;
		}
		set
		{
			this.price = value;
		}
	}
    // 宝石
    public int GemsPrice
    {
        get
        {
            return this.gemsPrice;
        }
        set
        {
            this.gemsPrice = value;
        }

    }
	public bool Purchased
	{ 
		get
		{
			return this.purchased;
		}
		set
		{
			this.purchased = value;
		}
	}

	public bool Default
	{ 
		get
		{
			return this._default;
		}
		set
		{
			this._default = value;
		}
	}

	public bool Cur
	{ 
		get
		{
			return cur;
		}
		set
		{
			cur = value;
		}
	}

	public int Type
	{
		get
		{
			return type;
		}
		set
		{
			type = value;
		}
	}

	public int ViewAdNeed
	{
		get
		{
			return view_ad_need;
		}
		set
		{
			view_ad_need = value;
		}
	}

	public int ViewAdRemain
	{
		get
		{
			return view_ad_remain;
		}
		set
		{
			view_ad_remain = value;
		}
	}

	/// <summary>
	/// Write-only. Setting it skips the enum mapping, and ColorChange then reads any value other
	/// than 1 or 2 as NotChange.
	/// </summary>
	public int Color_change_type
	{
		set
		{
			this.color_change_type = value;
		}
	}

	/// <summary>
	/// Converts between the int field and the enum. For example, setting ColorRelation stores 2,
	/// and reading 2 returns ColorRelation.
	/// </summary>
	public ColorChangeType ColorChange
	{
		get
		{
			if (this.color_change_type == 0)
			{
				return ColorChangeType.NotChange;
			}
			else if (this.color_change_type == 1)
			{
				return ColorChangeType.ChangeColor;
			}
			else if (this.color_change_type == 2)
			{
				return ColorChangeType.ColorRelation;
			}

			return ColorChangeType.NotChange;
		}
		set
		{
			switch (value)
			{
			case ColorChangeType.NotChange:
			this.color_change_type = 0;
			break;
			case ColorChangeType.ChangeColor:
			this.color_change_type = 1;
			break;
			case ColorChangeType.ColorRelation:
			this.color_change_type = 2;
			break;
			default:
			this.color_change_type = 0;
			break;  
			}
		}
	}
	
	public int NeedChangeBump
	{
		get
		{
			return this.need_change_bump;
		}
		set
		{
			this.need_change_bump = value;
		}
	}
	
	/// <summary>
	/// Returns the live list, so a caller that adds to it changes this entry.
	/// </summary>
	public List<SkillEntry> Skills
	{
		get
		{ 
			return this.skills;
		}
		set
		{
			this.skills = value;
		}
	}
	
	public List<String> ColorRelation
	{
		get
		{
			return this.colorRelation;
		}
		set
		{
			this.colorRelation = value;
		}
	}

	public int ChangeSkinInGame
	{
		get
		{
			return this.change_skin_in_game;
		}
		set
		{
			this.change_skin_in_game = value;
		}
	}
	
	
	public int NeedChangeShader
	{
		get
		{
			return this.need_change_shader;
		}
		set
		{
			this.need_change_shader = value;
		}
	}

	public bool CustomMask
	{
		get
		{
			return _customMask;
		}
		set
		{
			_customMask = value;
		}
	}
}
