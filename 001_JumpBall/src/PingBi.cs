/*
 * Loads a word list split on CR and LF, then reports whether a string contains any non-empty
 * listed word, ignoring case.
 */
using UnityEngine;

public class PingBi {
    static string[] pingBiList;
    public static void InitWordList(TextAsset _pingBiText) {
        pingBiList = _pingBiText.text.Split('\r', '\n');
    }
    public static bool IsPingbi(string word) {
        for (int i = 0; i < pingBiList.Length; i++) {
            // Blank entries come from CRLF pairs and blank lines.
            if (pingBiList[i].Length == 0)
                continue;
            if (word.ToLower().IndexOf(pingBiList[i].ToLower()) >= 0)
                return true;
        }
        return false;
    }
}
