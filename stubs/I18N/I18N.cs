// Stand-in for Honeti I18N (I18N, I18NText, LanguageCode): translates "^KEY" texts from a tab-separated language file.
//
// Language file (the TextAsset put in I18N._languageFile; the game loads it from bundle "async_asset", asset "langFile"):
//   UTF-8 text, one row a line, cells separated by a tab. Blank lines and lines starting with '#' are skipped.
//   First row: a first cell (e.g. "KEY"), then one language code a column, named as in LanguageCode (EN, SC, TC).
//   Other rows: the key without its '^' (a leading '^' is accepted too), then its text in each column's language.
//   In a text, the two characters \n stand for a line break.
//   Example:
//     KEY	EN	SC	TC
//     POPS_PLS_WAIT	Please wait...	请稍候...	請稍候...
// getValue("^KEY") gives the current language's text, else the EN text, else the key as given.
// A text that does not start with '^' is not a key and comes back unchanged.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Honeti
{
    public enum LanguageCode { EN, SC, TC }

    public class I18N : MonoBehaviour
    {
        static I18N _instance;
        public static I18N instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<I18N>();
                return _instance;
            }
        }

        public TextAsset _languageFile;
        public LanguageCode _defaultLang = LanguageCode.EN;

        LanguageCode _gameLang;
        bool _langSet;
        readonly Dictionary<LanguageCode, Dictionary<string, string>> _texts = new Dictionary<LanguageCode, Dictionary<string, string>>();

        /// <summary>Raised when the texts change (file loaded or language switched); I18NText components refresh on it.</summary>
        internal static event Action Changed;

        public LanguageCode gameLang => _langSet ? _gameLang : _defaultLang;

        void Awake()
        {
            if (_instance == null) _instance = this;
            if (_languageFile != null) init();
        }

        /// <summary>Reads _languageFile (which may be null: then every key stays untranslated) and refreshes the texts.</summary>
        public void init()
        {
            _texts.Clear();
            var text = _languageFile != null ? _languageFile.text : null;
            if (!string.IsNullOrEmpty(text))
            {
                LanguageCode?[] columns = null;
                foreach (var raw in text.Split('\n'))
                {
                    var line = raw.TrimEnd('\r');
                    if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
                    var cells = line.Split('\t');
                    if (columns == null)
                    {
                        columns = new LanguageCode?[cells.Length];
                        for (int i = 1; i < cells.Length; i++)
                        {
                            LanguageCode code;
                            if (Enum.TryParse(cells[i].Trim(), true, out code)) { columns[i] = code; _texts[code] = new Dictionary<string, string>(); }
                            else Debug.LogWarning("I18N: unknown language column " + cells[i]);
                        }
                        continue;
                    }
                    var key = cells[0].Trim().TrimStart('^');
                    for (int i = 1; i < cells.Length && i < columns.Length; i++)
                        if (columns[i].HasValue && cells[i].Length > 0)
                            _texts[columns[i].Value][key] = cells[i].Replace("\\n", "\n");
                }
            }
            Changed?.Invoke();
        }

        public void setLanguage(LanguageCode language)
        {
            _gameLang = language;
            _langSet = true;
            Changed?.Invoke();
        }

        public string getValue(string key)
        {
            if (string.IsNullOrEmpty(key) || key[0] != '^') return key;
            var bare = key.Substring(1);
            Dictionary<string, string> table;
            string value;
            if (_texts.TryGetValue(gameLang, out table) && table.TryGetValue(bare, out value)) return value;
            if (_texts.TryGetValue(LanguageCode.EN, out table) && table.TryGetValue(bare, out value)) return value;
            return key;
        }
    }

    /// <summary>Keeps the "^KEY" found in its object's Text and shows that key's translation.</summary>
    public class I18NText : MonoBehaviour
    {
        [SerializeField] string _key;

        void OnEnable()
        {
            I18N.Changed += Refresh;
            updateTranslation();
        }

        void OnDisable() { I18N.Changed -= Refresh; }

        void Refresh()
        {
            if (this == null) { I18N.Changed -= Refresh; return; }
            updateTranslation();
        }

        /// <summary>Takes the Text's content as the key when it starts with '^', then shows the key's text. Fonts are not switched here.</summary>
        public void updateTranslation(bool changeFont = true)
        {
            var text = GetComponent<Text>();
            if (text == null) return;
            if (!string.IsNullOrEmpty(text.text) && text.text[0] == '^') _key = text.text;
            if (!string.IsNullOrEmpty(_key) && I18N.instance != null) text.text = I18N.instance.getValue(_key);
        }
    }
}
