/*
 * Store data entries: skills with localized text, plus tile and skin entries that build on
 * BaseEntry parsing by adding ownership from UserDao. Skins also read suit flags and child skin
 * ids.
 */
using System;
using System.Collections.Generic;
using LitJson;


public class SkillEntry
{
    private string name;
    private string id;
    private string desc;

    public SkillEntry()
    {
    }

    public string Name
    {
        // Stores a localization key and returns the I18N lookup on every read; Desc works the same
        // way.
        get { return Honeti.I18N.instance.getValue(name); }
        set { name = value; }
    }

    public string Id
    {
        get
        {
            return id; 
        }
        set { id = value; }
    }

    public string Desc
    {
        get 
        {
            return Honeti.I18N.instance.getValue(desc); 
        }
        set { desc = value; }
    }

    private double buff;
	
	public double Buff {
		get {
			return this.buff;
		}
		set {
			buff = value;
		}
	}

    private string buffDisplay;

    public string BuffDisplay
    {
        get
        {
            return buffDisplay;
        }
        set
        {
            buffDisplay = value;
        }
    }

    private string type = string.Empty;

    public string Type
    {
        get
        {
            // An unset or empty type reads as "skin"; a null assigned through the setter is
            // returned as null.
            if (type == string.Empty)
            {
                return "skin";
            }
            return type;
        }
        set { type = value; }
    }

    private string functionId;

    public string FunctionId
    {
        get { return functionId; }
        set { functionId = value; }
    }
}

public class TileEntry : BaseEntry
{
    public TileEntry()
    {
    }

    public void Parse(JsonData d, Dictionary<string, SkillEntry> idToSkillEntreisDic)
    {
        base.Parse(d, idToSkillEntreisDic);
        // A tile counts as purchased when it is marked Default or UserDao reports it as owned.
        Purchased = this.Default || UserDao.Instance.hasOwnedTile(Id);
    }
}

public class SkinEntry : BaseEntry
{
    private string[] _childSkins;
    private bool _suit;
    private bool _inSuit;

    public SkinEntry()
    {
    }

    public void Parse(JsonData d, Dictionary<string, SkillEntry> idToSkillEntreisDic)
    {
        base.Parse(d, idToSkillEntreisDic);
        Purchased = this.Default || UserDao.Instance.hasOwnedSkin(Id);
        // Purchased is already set before this block. If the suit fields fail to parse, the error
        // is logged and the remaining suit fields keep their defaults.
        try
        {
            Suit = d["suit"] != null ? d["suit"].ValueAsBoolean() : false;
            InSuit = d["inSuit"] != null ? d["inSuit"].ValueAsBoolean() : false;
            if (Suit && d.ValueAsObject().ContainsKey("child_skins"))
            {
                // Only suits read child ids, given as one comma-separated string; for example,
                // "201,202" becomes two ids.
                ChildSkins = d["child_skins"].ValueAsString().Split(',');
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("SkinEntry Parse exception msg = " + e.Message);
        }
    }

    public string[] ChildSkins
    {
        get
        {
            return _childSkins;
        }
        set
        {
            _childSkins = value;
        }
    }

    public bool Suit
    {
        get
        {
            return _suit;
        }
        set
        {
            _suit = value;
        }
    }

    public bool InSuit
    {
        get
        {
            return _inSuit;
        }
        set
        {
            _inSuit = value;
        }
    }
}

public class InkBottleEntry : ItemEntry
{
    public string colorId;

    public InkBottleEntry()
    {
    }

    public string ColorId
    {
        get
        {
            // Reads "color_id" from Properties on every access; the public colorId field is
            // neither read nor written here.
            return this.Properties["color_id"].ValueAsString();
        }
    }
}
