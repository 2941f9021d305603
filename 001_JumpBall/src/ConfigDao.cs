/*
 * Lazily created singleton that keeps skin configuration JSON in PlayerPrefs and reloads skins
 * whenever it is replaced.
 */
using LitJson;
using UnityEngine;

public class ConfigDao {
	private static volatile ConfigDao instance;
	private static object syncRoot = new object();
	private JsonData _skins;

	private ConfigDao() {
        
    }

	public static ConfigDao Instance
    {
        get
        {
            // The check is repeated inside the lock so two threads cannot both create an instance.
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new ConfigDao();
                }
            }

            return instance;
        }
    }

	public JsonData Skins {
		get {
			// An empty stored string leaves _skins null, so the next get reads PlayerPrefs again.
			if (_skins == null) {
				string skinPref = PlayerPrefs.GetString ("config_skins", string.Empty);
				if (skinPref != string.Empty) {
					_skins = JsonMapper.ToObject (skinPref);
				}
			}
			return _skins;
        }
		set {
			_skins = value;
			// Persists before reloading so LoadSkins sees the new value.
			PlayerPrefs.SetString ("config_skins", _skins.ToJson ());
			SkinDao.Instance.LoadSkins ();
		}
	}
}
