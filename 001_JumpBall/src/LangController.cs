using System;
using System.Collections.Generic;
using Honeti;
using UnityEngine;

/// <summary>
/// App-wide language choice: the saved one (PlayerPrefs "LANGUAGE_CODE", a LanguageCode name),
/// else the device language. It is applied to I18N at start.
/// </summary>
public class LangController : MonoBehaviour
{
    public static LangController Instance = null;

    private const string PREFS_LANG_KEY = "LANGUAGE_CODE";

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        if (null != I18N.instance)
        {
            I18N.instance.setLanguage(getLangCode());
        }
    }

    public LanguageCode getLangCode()
    {
        LanguageCode saved;
        if (Enum.TryParse(PlayerPrefs.GetString(PREFS_LANG_KEY, string.Empty), out saved))
        {
            return saved;
        }
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
                return LanguageCode.SC;
            case SystemLanguage.ChineseTraditional:
                return LanguageCode.TC;
            default:
                return LanguageCode.EN;
        }
    }

    /// <summary>
    /// The player's choice (LanguagePopup): saved, and applied to I18N's texts.
    /// </summary>
    public void setLangCode(LanguageCode code)
    {
        PlayerPrefs.SetString(PREFS_LANG_KEY, code.ToString());
        I18N.instance.setLanguage(code);
    }

    /// <summary>
    /// The languages the language file holds, in its column order: row index to code. Read from
    /// the file's first row (key column, then one language code a column); empty until the file is
    /// loaded.
    /// </summary>
    public Dictionary<int, LanguageCode> dicLang
    {
        get
        {
            Dictionary<int, LanguageCode> langs = new Dictionary<int, LanguageCode>();
            TextAsset file = null != I18N.instance ? I18N.instance._languageFile : null;
            if (null == file || string.IsNullOrEmpty(file.text))
            {
                return langs;
            }
            foreach (string line in file.text.Split('\n'))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] cells = line.TrimEnd('\r').Split('\t');
                for (int i = 1; i < cells.Length; i++)
                {
                    LanguageCode code;
                    if (Enum.TryParse(cells[i].Trim(), true, out code))
                    {
                        langs[langs.Count] = code;
                    }
                }
                break;
            }
            return langs;
        }
    }
}
